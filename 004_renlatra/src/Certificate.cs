/*
 * Holds one X.509 certificate from the current user's personal ("MY") store and signs XML with its
 * private key. An instance starts empty. One of the Find methods fills X509 from the store, either
 * through a selection dialog or by serial number or subject, and each reports whether it found a
 * match. Sign first calls ValidateCertificate to confirm that a certificate with the same subject
 * is still in the store. It then appends an enveloped XML-DSig signature beside every element with
 * the requested tag name. GlobalCertificate is one process-wide instance shared by callers, and
 * ParentWindowHandle sets the owner window of the selection dialog.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography;
using System.Security.Policy;
using SignedXmlWithId = GalveTix.General.SignedXmlWithId;

namespace renlatra
{
    internal class Certificate
    {
        public System.Security.Cryptography.X509Certificates.X509Certificate2 X509 { get; private set; }
        /// <summary>
        /// Created empty by the static constructor, so it is never null; it is only Empty until a
        /// lookup fills it.
        /// </summary>
        public static Certificate GlobalCertificate { get; private set; }
        /// <summary>
        /// IntPtr.Zero gives the selection dialog no owner window; set it before calling
        /// FindManually to parent the dialog.
        /// </summary>
        public static IntPtr ParentWindowHandle { get; set; }

        static Certificate()
        {
            GlobalCertificate = new Certificate();
            ParentWindowHandle = IntPtr.Zero;
        }


        public Certificate()
        {
            X509 = null;
        }

        public Certificate(System.Security.Cryptography.X509Certificates.X509Certificate2 x509cert)
        {
            X509 = x509cert;
        }

        /// <summary>
        /// True until a Find method succeeds or the certificate constructor is used.
        /// </summary>
        public bool Empty
        {
            get
            {
                return X509 == null;
            }
        }

        /// <summary>
        /// Apresenta uma tela para selecionar o certificado
        /// </summary>
        /// <returns>Se encontrar o certificado, retorna true</returns>
        public bool FindManually()
        {
            X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
            store.Open(OpenFlags.OpenExistingOnly);
            // Only certificates valid at the current time and carrying the DigitalSignature key
            // usage are offered. SingleSelection limits the choice to one, and cancelling returns
            // an empty collection, so found stays false.
            X509Certificate2Collection scollection = X509Certificate2UI.SelectFromCollection(store.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, true)
                .Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, true), "Certificados Digitais", "Selecione o Certificado Digital para uso no aplicativo", X509SelectionFlag.SingleSelection, ParentWindowHandle);

            bool found = false;
            if (scollection.Count > 0)
            {
                X509 = scollection[0];
                found = true;
            }
            store.Close();
            return found;
        }

        /// <summary>
        /// Busca o certificado no repositorio pelo numero serial
        /// </summary>
        /// <returns>Se encontrar o certificado, retorna true</returns>
        public bool FindBySerialNumber(string serialnumber)
        {
            X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
            store.Open(OpenFlags.OpenExistingOnly);
            // Time validity and key usage are filtered with validOnly true, so only certificates
            // that also pass validation remain; the serial number match is not validated again.
            X509Certificate2Collection scollection = store.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, true)
                .Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, true)
                .Find(X509FindType.FindBySerialNumber, serialnumber, false);

            bool found = false;
            if (scollection.Count > 0)
            {
                // With several matches the first one is kept; with no match X509 keeps its
                // previous value.
                X509 = scollection[0];
                found = true;
            }
            store.Close();
            return found;
        }

        /// <summary>
        /// Busca o certificado no repositorio pelo nome do titular
        /// </summary>
        /// <returns>Se encontrar o certificado, retorna true</returns>
        public bool FindByName(string name)
        {
            X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
            store.Open(OpenFlags.OpenExistingOnly);
            // Unlike the other lookups, this one does not require the certificate to be currently
            // valid; it only requires the DigitalSignature usage, with validOnly false.
            X509Certificate2Collection scollection = store.Certificates.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, false)
                .Find(X509FindType.FindBySubjectDistinguishedName, name, false);

            bool found = false;
            if (scollection.Count > 0)
            {
                X509 = scollection[0];
                found = true;
            }
            store.Close();
            return found;
        }

        /// <summary>
        /// Retorna se o certificado é un certificado valido
        /// </summary>
        /// <returns></returns>
        public bool ValidateCertificate()
        {
            // The check is by subject only: any certificate in the store with the same subject
            // distinguished name makes this true, and an empty instance returns false.
            if (X509 != null)
            {
                string nome = "";

                nome = X509.Subject;
                X509Store collection = new X509Store("MY", System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);
                collection.Open(OpenFlags.OpenExistingOnly);
                return (collection.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, nome, false).Count > 0);
            }
            return false;
        }


        /// <summary>
        /// Assina digitalmente um Xml com base no certificado e 
        /// assina todas as tags informadas
        /// </summary>
        /// <param name="xml">Xml a ser assinado</param>
        /// <param name="refTag">Tag a ser assinada</param>
        /// <returns>Xml assinado</returns>
        public string Sign(string xml, string refTag)
        {
            // Fails before any parsing when no certificate is loaded or its subject is no longer
            // in the store.
            if (!ValidateCertificate())
            {
                throw new Exception("Ocorreu um erro ao acessar o certificado digital.");
            }
            try
            {
                XmlDocument doc = new XmlDocument();
                // Whitespace is dropped on load, so the digests and the returned text are both
                // computed on the document without insignificant whitespace.
                doc.PreserveWhitespace = false;
                doc.LoadXml(xml);

                // Matching is by qualified tag name over the whole document, so every element with
                // that name is signed, each with its own Signature element.
                XmlNodeList list = doc.GetElementsByTagName(refTag);
                if (list.Count == 0)
                {
                    throw new Exception("A tag de assinatura " + refTag.Trim() + " não existe.");
                }

                //Assinando
                try
                {
                    foreach (XmlNode node in list)
                    {
                        // A new SignedXml per element keeps each signature to a single reference.
                        SignedXmlWithId signedXml = new SignedXmlWithId(doc);
                        signedXml.SigningKey = X509.PrivateKey;
                        // The layouts require RSA-SHA1 with a SHA-1 digest, not the runtime default.
                        signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
                        Reference reference = new Reference();
                        reference.DigestMethod = SignedXml.XmlDsigSHA1Url;

                        // The reference points at the element's Id attribute value; for example,
                        // Id="NFe123" gives "#NFe123". Without an Id attribute the Uri is left
                        // unset.
                        foreach (XmlAttribute attr in node.Attributes)
                        {
                            if (attr.Name == "Id")
                            {
                                reference.Uri = "#" + attr.InnerText;
                                break;
                            }
                        }

                        // The enveloped transform excludes the Signature element from the digest,
                        // and C14N canonicalizes the content before hashing; the transforms apply
                        // in the order they are added.
                        XmlDsigEnvelopedSignatureTransform xml_trans = new XmlDsigEnvelopedSignatureTransform();
                        reference.AddTransform(xml_trans);

                        XmlDsigC14NTransform c14nTransform = new XmlDsigC14NTransform();
                        reference.AddTransform(c14nTransform);
                        signedXml.AddReference(reference);

                        //Pegando a chave pública
                        KeyInfo ki = new KeyInfo();
                        // KeyInfo carries the whole certificate, so a verifier can take the public
                        // key from the signature itself.
                        ki.AddClause(new KeyInfoX509Data(X509));
                        signedXml.KeyInfo = ki;

                        //Computando a assinatura
                        signedXml.ComputeSignature();

                        XmlElement signature = signedXml.GetXml();

                        // The signature is imported into doc and appended as the last child of the
                        // signed element's parent, so it follows that element as a sibling.
                        node.ParentNode.AppendChild(doc.ImportNode(signature, true));
                    }
                    // Returns the whole document, including every added signature, as one string.
                    return doc.OuterXml;
                }
                catch (Exception ex)
                {
                    throw new Exception("Erro: Ao assinar o documento - " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Erro: XML mal formado - " + ex.Message);
            }
        }
    }
}
