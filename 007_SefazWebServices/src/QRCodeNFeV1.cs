/*
 * Builds the version 1.00 NFC-e QR code URL from an NFe XML document. LoadFromXml fills the
 * properties from the infNFe element, including the digest value, and GetUrl joins them into a
 * query string. A hash of that query string plus the token is appended as cHashQRCode. Clear or
 * LoadFromXml should run before GetUrl so that XmlVersao, the ids and the values are set.
 */
using System.Xml;
using Sefaz.Extensions;

namespace Sefaz.WebServices
{
    /// <summary>
    /// QR code of the layouts before 4.00 (nVersao 100): the parameters go as name=value pairs and
    /// cHashQRCode is the SHA-1 of the pairs followed by the token (CSC).
    /// </summary>
    public class QRCodeNFeV1 : QRCodeNFe
    {
        public string ChaveAcessoNFe { get; set; }
        public string XmlVersao { get; set; }
        public int Ambiente { get; set; }
        public string DocumentoDestinatario { get; set; }
        public string DataHoraEmissao { get; set; }
        public string ValorTotal { get; set; }
        public string ValorICMS { get; set; }
        public string digVal { get; set; }

        public override string Versao()
        {
            return "1.00";
        }

        public override void Clear()
        {
            ChaveAcessoNFe = string.Empty;
            XmlVersao = "100";
            Ambiente = 1;  //1 - PRODUCAO 2- TESTE
            DocumentoDestinatario = string.Empty;
            Token = string.Empty;
            IdToken = 1;
        }

        public override void LoadFromXml(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlNamespaceManager nsManager = new XmlNamespaceManager(doc.NameTable);
            // The prefix "ns" is bound to the root's namespace because XPath without a prefix
            // would not match elements in the NFe default namespace.
            nsManager.AddNamespace("ns", doc.DocumentElement.NamespaceURI);

            XmlNode node = doc.SelectSingleNode("//ns:NFe/ns:infNFe", nsManager);
            // When infNFe is absent, every property keeps its earlier value.
            if (node != null)
            {
                // The Id attribute carries "NFe" in front of the key; removing it leaves only the
                // access key digits.
                ChaveAcessoNFe = node.Attributes["Id"].Value.Replace("NFe", string.Empty);
                // The tpAmb, dhEmi, vNF and vICMS nodes must exist; a missing one leaves a null
                // node and the call throws.
                Ambiente = int.Parse(node.SelectSingleNode("ns:ide/ns:tpAmb", nsManager).InnerText);
                // cDest is the recipient's CNPJ, CPF or foreign id, left out when there is none.
                XmlNode dest = node.SelectSingleNode("ns:dest/ns:CNPJ|ns:dest/ns:CPF|ns:dest/ns:idEstrangeiro", nsManager);
                DocumentoDestinatario = dest != null ? dest.InnerText : string.Empty;
                DataHoraEmissao = node.SelectSingleNode("ns:ide/ns:dhEmi", nsManager).InnerText;
                ValorTotal = node.SelectSingleNode("ns:total/ns:ICMSTot/ns:vNF", nsManager).InnerText;
                ValorICMS = node.SelectSingleNode("ns:total/ns:ICMSTot/ns:vICMS", nsManager).InnerText;
                digVal = this.LoadDigestValue(doc);
            }
        }

        public override string GetUrl()
        {
            string parameters = "chNFe=" + ChaveAcessoNFe + "&nVersao=" + XmlVersao + "&tpAmb=" + Ambiente;
            // cDest is left out entirely when there is no recipient document, so the hash covers
            // one pair fewer.
            if (DocumentoDestinatario != string.Empty)
            {
                parameters += "&cDest=" + DocumentoDestinatario;
            }
            // IdToken is padded to six digits, so 1 becomes "000001".
            parameters += "&dhEmi=" + DataHoraEmissao.EncodeToHex() + "&vNF=" + ValorTotal + "&vICMS=" + ValorICMS +
                          "&digVal=" + digVal + "&cIdToken=" + IdToken.ToString("000000");

            // The hash covers only the parameters followed by the token, never BaseUrl or the
            // cHashQRCode pair itself.
            return BaseUrl + "?" + parameters + "&cHashQRCode=" + this.MakeHash(parameters + this.Token);
        }
    }
}
