/*
 * Looks up signing certificates in the current user's personal (MY) store in three ways: by
 * subject distinguished name, by serial number or through a selection dialog. Each method first
 * narrows the store to certificates that are valid at the current local time and whose key usage
 * includes digital signature. It then applies its own filter and returns the first match. An empty
 * search value, no match, a cancelled dialog or any exception all return null rather than
 * throwing.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Sefaz.Certificates
{
    public static class CertificateManager
    {
        public static X509Certificate2 SearchByName(string name)
        {
            X509Certificate2 x509cert = new X509Certificate2();

            try
            {
                X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
                store.Open(OpenFlags.OpenExistingOnly);

                X509Certificate2Collection certCollection = store.Certificates;
                // validOnly is false in both filters here, so certificates that fail chain
                // validation remain candidates, unlike in the other two searches.
                X509Certificate2Collection findCollection = certCollection.Find(X509FindType.FindByTimeValid,
                    DateTime.Now, false);

                X509Certificate2Collection filterCollection = findCollection.Find(
                    X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, false);

                // An empty name yields null without any further search.
                if (name != "")
                {
                    X509Certificate2Collection nameCollection = filterCollection.Find(
                        X509FindType.FindBySubjectDistinguishedName, name, false);

                    if (nameCollection.Count == 0)
                    {
                        return null;
                    }
                    else
                    {
                        // When several certificates share the subject, the first in collection
                        // order is returned.
                        x509cert = nameCollection[0];
                    }
                }
                else
                {
                    return null;
                }

                store.Close();
                return x509cert;
            }
            catch (Exception)
            {
                // Exceptions, such as a store that cannot be opened, are swallowed and reported as
                // null, the same as no match.
                return null;
            }
        }

        public static X509Certificate2 SearchBySerialNumber(string serialnumber)
        {
            X509Certificate2 x509cert = new X509Certificate2();

            try
            {
                X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
                store.Open(OpenFlags.OpenExistingOnly);

                X509Certificate2Collection certCollection = store.Certificates;
                // validOnly true limits both filters to certificates that also pass chain
                // validation.
                X509Certificate2Collection findCollection = certCollection.Find(X509FindType.FindByTimeValid,
                    DateTime.Now, true);

                X509Certificate2Collection filterCollection = findCollection.Find(
                    X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, true);

                if (serialnumber != "")
                {
                    // The serial number string goes straight to FindBySerialNumber; if nothing
                    // matches, the result is null.
                    X509Certificate2Collection nameCollection = filterCollection.Find(
                        X509FindType.FindBySerialNumber, serialnumber, false);

                    if (nameCollection.Count == 0)
                    {
                        return null;
                    }
                    else
                    {
                        x509cert = nameCollection[0];
                    }
                }
                else
                {
                    return null;
                }

                store.Close();
                return x509cert;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static X509Certificate2 SearchManually()
        {
            X509Certificate2 x509cert = new X509Certificate2();

            try
            {
                X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
                store.Open(OpenFlags.OpenExistingOnly);

                X509Certificate2Collection certCollection = store.Certificates;
                X509Certificate2Collection findCollection = certCollection.Find(X509FindType.FindByTimeValid,
                    DateTime.Now, true);
                X509Certificate2Collection filterCollection = findCollection.Find(
                    X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, true);
                // Opens a modal Windows dialog listing the filtered certificates. The user can
                // pick at most one; cancelling gives an empty collection, which returns null.
                X509Certificate2Collection selectCollection = X509Certificate2UI.SelectFromCollection(filterCollection,
                    "Certificados Digitais", "Selecione o Certificado Digital para uso no aplicativo",
                    X509SelectionFlag.SingleSelection);

                if (selectCollection.Count == 0)
                {
                    return null;
                }
                else
                {
                    x509cert = selectCollection[0];
                    store.Close();

                    return x509cert;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
