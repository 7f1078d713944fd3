// Stands in for: nothing; checks that make-cert.sh installed the test A1 certificate the way the parts
// look it up (CurrentUser "MY", time-valid + chain-valid, digital signature, private key usable).
// Run: mcs -out:out/CheckCert.exe CheckCert.cs && mono out/CheckCert.exe
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

static class CheckCert
{
    static int Main()
    {
        string serial = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "serial.txt")).Trim();
        X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
        store.Open(OpenFlags.OpenExistingOnly);
        X509Certificate2Collection found = store.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, true)
            .Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, true)
            .Find(X509FindType.FindBySerialNumber, serial, true);
        foreach (X509Certificate2 c in found)
            Console.WriteLine(c.SerialNumber + " " + c.Subject + " HasPrivateKey=" + c.HasPrivateKey + " Verify=" + c.Verify());
        RSA rsa = found.Count == 1 && found[0].HasPrivateKey ? (RSA)found[0].PrivateKey : null;
        bool ok = rsa != null && rsa.SignData(new byte[] { 1 }, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1).Length > 0;
        Console.WriteLine(ok ? "OK" : "FAIL");
        return ok ? 0 : 1;
    }
}
