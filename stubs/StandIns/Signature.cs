// Stands in for: the XML-signature check the SEFAZ and city NFS-e servers make on what they receive
// (enveloped XMLDSig, reference by Id, checked against the X509 certificate the signer put in KeyInfo).
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace StandIns
{
    class SignedXmlWithId : SignedXml
    {
        public SignedXmlWithId(XmlDocument doc) : base(doc) { }

        public override XmlElement GetIdElement(XmlDocument doc, string id)
        {
            XmlElement found = base.GetIdElement(doc, id);
            return found ?? doc.SelectSingleNode("//*[@Id='" + id + "']") as XmlElement;
        }
    }

    static class Signature
    {
        /// <summary>Checks the ds:Signature child of <paramref name="signed"/> whose reference is
        /// "#"+ the Id of <paramref name="info"/>. Returns null when valid, else the reason.</summary>
        public static string Check(XmlElement signed, XmlElement info, out X509Certificate2 cert)
        {
            cert = null;
            XmlDocument doc = signed.OwnerDocument;
            XmlElement sig = Xml.Child(signed, "Signature");
            if (sig == null || sig.NamespaceURI != SignedXml.XmlDsigNamespaceUrl) return "sem assinatura";
            SignedXmlWithId signedXml = new SignedXmlWithId(doc);
            try
            {
                signedXml.LoadXml(sig);
                string id = info == null ? null : info.GetAttribute("Id");
                if (signedXml.SignedInfo.References.Count != 1 || ((Reference)signedXml.SignedInfo.References[0]).Uri != "#" + id)
                    return "referência da assinatura difere do Id";
                foreach (KeyInfoClause clause in signedXml.KeyInfo)
                    if (clause is KeyInfoX509Data x509 && x509.Certificates != null && x509.Certificates.Count > 0)
                        cert = (X509Certificate2)x509.Certificates[0];
                if (cert == null) return "certificado ausente";
                if (DateTime.Now < cert.NotBefore || DateTime.Now > cert.NotAfter) return "certificado fora da validade";
                return signedXml.CheckSignature(cert, true) ? null : "assinatura difere do calculado";
            }
            catch (Exception ex)
            {
                return "assinatura inválida: " + ex.Message;
            }
        }
    }
}
