/*
 * Declares P/Invoke entry points into advapi32 and crypt32 plus the enum values handed to them;
 * each import returns a Win32 success flag, and SetLastError lets a caller read the failure code
 * with Marshal.GetLastWin32Error right after a false result.
 */
using System;
using System.Runtime.InteropServices;

namespace renlatra
{
    /// <summary>
    /// CryptoAPI calls used to hand a private key's PIN to its provider (advapi32/crypt32, Windows).
    /// </summary>
    internal static class SafeNativeMethods
    {
        [Flags]
        public enum CryptContextFlags : uint
        {
            Silent = 0x40
        }

        public enum CryptParameter : uint
        {
            KeyExchangePin = 0x20
        }

        public enum CertificateProperty : uint
        {
            CryptoProviderHandle = 1
        }

        /// <summary>
        /// hProv is ref so the handle the native call acquires is written back to the caller;
        /// CharSet.Unicode marshals the names as UTF-16.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptAcquireContext(ref IntPtr hProv, string pszContainer, string pszProvider, int dwProvType, CryptContextFlags dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptSetProvParam(IntPtr hProv, CryptParameter dwParam, [In] byte[] pbData, uint dwFlags);

        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CertSetCertificateContextProperty(IntPtr pCertContext, CertificateProperty propertyId, uint dwFlags, IntPtr pvData);
    }
}
