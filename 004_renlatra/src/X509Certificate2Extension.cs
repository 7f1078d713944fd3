/*
 * Sets a PIN for a certificate's private key in code. It opens a CryptoAPI context for the key's
 * container, sets the PIN on that context, and attaches the context to the certificate.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace renlatra
{
    internal static class X509Certificate2Extension
    {
        public static void SetPinForPrivateKey(this X509Certificate2 certificate, string pin)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }
            // The cast requires a CSP-based RSA key; any other key type throws
            // InvalidCastException here. The container name, provider name and provider type of
            // that key select the context that is acquired silently next.
            RSACryptoServiceProvider rsaProvider = (RSACryptoServiceProvider)certificate.PrivateKey;
            IntPtr handle = IntPtr.Zero;
            // The PIN is passed as its ASCII bytes.
            byte[] byteArr = System.Text.Encoding.ASCII.GetBytes(pin);
            SafeNativeMethods.CryptAcquireContext(ref handle, rsaProvider.CspKeyContainerInfo.KeyContainerName, rsaProvider.CspKeyContainerInfo.ProviderName, rsaProvider.CspKeyContainerInfo.ProviderType, SafeNativeMethods.CryptContextFlags.Silent);
            SafeNativeMethods.CryptSetProvParam(handle, SafeNativeMethods.CryptParameter.KeyExchangePin, byteArr, 0);
            // The handle whose key exchange PIN was just set is stored on the certificate context
            // as its crypto provider handle.
            SafeNativeMethods.CertSetCertificateContextProperty(certificate.Handle, SafeNativeMethods.CertificateProperty.CryptoProviderHandle, 0, handle);
        }
    }
}
