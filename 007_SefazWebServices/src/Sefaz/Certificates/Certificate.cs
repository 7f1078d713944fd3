/*
 * Wraps an X509 certificate for COM callers: it checks that the certificate's subject is present
 * in the current user's personal store and signs XML elements with it. Sign runs the same store
 * check first. It then signs every element with the requested tag name, appends an enveloped
 * XML-DSig signature beside each one and returns the whole document as a string. While
 * X509Certificate is null, ValidateCertificate returns false and Sign throws.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Sefaz.Xml;
using SignedXmlWithId = GalveTix.General.SignedXmlWithId;

namespace Sefaz.Certificates
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("Sefaz.Certificate")]
    [ComVisible(true)]
    public class Certificate
    {
        public X509Certificate2 X509Certificate { get; set; }

        public Certificate()
        {
            X509Certificate = null;
        }

        /// <summary>
        /// Any exception from the store lookup, such as the store failing to open, becomes false.
        /// </summary>
        public bool ValidateCertificate()
        {
            try
            {
                return TestCertificate(X509Certificate);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string GetExpirationDate()
        {
            if (X509Certificate != null)
            {
                return X509Certificate.GetExpirationDateString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Matches by subject distinguished name only, with validOnly false. Any certificate in the
        /// CurrentUser MY store with the same subject makes this pass, even one that is not the
        /// wrapped certificate or is no longer valid.
        /// </summary>
        private bool TestCertificate(X509Certificate2 x509c)
        {
            if (x509c == null)
            {
                return false;
            }

            string subjectName = x509c.Subject;

            X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
            store.Open(OpenFlags.OpenExistingOnly);
            return store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, subjectName, false).Count > 0;
        }

        public string Sign(string xml, string refTag)
        {
            // This check runs outside the try blocks, so store errors escape unwrapped, while a
            // null certificate becomes a SignatureException.
            if (!TestCertificate(X509Certificate))
            {
                throw new SignatureException("Ocorreu um erro ao acessar o certificado digital.");
            }

            try
            {
                XmlDocument document = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the input are not
                // fetched during loading.
                document.XmlResolver = null;
                document.PreserveWhitespace = false;
                document.LoadXml(xml);
                XmlNodeList nodeToSign = document.GetElementsByTagName(refTag);

                if (nodeToSign.Count == 0)
                {
                    throw new SignatureException("A tag de assinatura " + refTag.Trim() + " não existe.");
                }

                try
                {
                    // Each matching element gets its own signature, so two matches produce two
                    // Signature elements in the output.
                    foreach (XmlNode node in nodeToSign)
                    {
                        SignedXmlWithId signedXml = new SignedXmlWithId(document);
                        signedXml.SigningKey = X509Certificate.PrivateKey;
                        // The layouts require RSA-SHA1 with a SHA-1 digest, not the runtime default.
                        signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;

                        Reference reference = new Reference();
                        reference.DigestMethod = SignedXml.XmlDsigSHA1Url;

                        // Only the first attribute named exactly "Id" (case-sensitive) sets the
                        // reference URI; for example, Id="CTe1" gives "#CTe1".
                        foreach (XmlAttribute item in node.Attributes)
                        {
                            if (item.Name == "Id")
                            {
                                reference.Uri = "#" + item.InnerText;
                                break;
                            }
                        }

                        // The enveloped transform comes first so the Signature element is excluded
                        // from the digest; C14N then canonicalizes what remains. A verifier must
                        // apply the same transforms.
                        XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();
                        reference.AddTransform(env);

                        XmlDsigC14NTransform c14 = new XmlDsigC14NTransform();
                        reference.AddTransform(c14);

                        signedXml.AddReference(reference);

                        // Embedding the certificate in KeyInfo gives a verifier the public key
                        // along with the signature.
                        KeyInfo keyInfo = new KeyInfo();
                        keyInfo.AddClause(new KeyInfoX509Data(X509Certificate));
                        signedXml.KeyInfo = keyInfo;

                        signedXml.ComputeSignature();

                        XmlElement signature = signedXml.GetXml();
                        // ImportNode gives the generated element to this document before it is
                        // appended as the last child of the signed element's parent.
                        node.ParentNode.AppendChild(document.ImportNode(signature, true));
                    }

                    return document.OuterXml;
                }
                catch (Exception e)
                {
                    throw new SignatureException("Erro: Ao assinar o documento - " + e.Message);
                }
            }
            catch (Exception e)
            {
                // This outer catch also receives the missing-tag and signing SignatureExceptions.
                // Every failure inside the try therefore reaches the caller with the prefix "Erro:
                // XML mal formado - ", e.g. "Erro: XML mal formado - A tag de assinatura X não
                // existe.".
                throw new SignatureException("Erro: XML mal formado - " + e.Message);
            }
        }
    }
}
