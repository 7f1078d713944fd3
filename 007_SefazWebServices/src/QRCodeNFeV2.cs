/*
 * Builds the version-2 consultation QR code URL of an electronic invoice from its signed XML.
 * LoadFromXml reads the access key, environment, emission type, emission day, total and digest
 * value into properties. GetUrl joins these with "|" and appends an upper-case SHA-1 hex hash of
 * those parameters followed by Token. BaseUrl, Token and IdToken are not read from the XML and
 * must be set before GetUrl; Clear, called by the base constructor, sets the defaults.
 */
using System;
using System.Security.Cryptography;
using System.Xml;

namespace Sefaz.WebServices
{
    public class QRCodeNFeV2 : QRCodeNFe
    {
        public string ChaveAcessoNFe { get; set; }
        public string XmlVersao { get; set; }
        public int Ambiente { get; set; }
        public bool Contingencia { get; set; }
        public string DiaEmissao { get; set; }
        public string ValorTotal { get; set; }
        public string digVal { get; set; }

        public override string Versao()
        {
            return "2.00";
        }

        public override void Clear()
        {
            ChaveAcessoNFe = string.Empty;
            XmlVersao = "2";
            Ambiente = 1;  //1 - PRODUCAO 2- TESTE
            Token = string.Empty;
            IdToken = 1;
        }

        public override void LoadFromXml(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlNamespaceManager nsManager = new XmlNamespaceManager(doc.NameTable);
            // The document element's namespace is bound to the prefix "ns", so the queries below
            // only find infNFe and its children in that same namespace.
            nsManager.AddNamespace("ns", doc.DocumentElement.NamespaceURI);
            
            XmlNode node = doc.SelectSingleNode("//ns:NFe/ns:infNFe", nsManager);
            // When no NFe/infNFe element is found, every property keeps its previous value.
            if (node != null)
            {
                //chNFe
                ChaveAcessoNFe = node.Attributes["Id"].Value.Replace("NFe", string.Empty);
                //Ambiente
                string tpAmb = node.SelectSingleNode("ns:ide/ns:tpAmb", nsManager).InnerText;
                // Throws FormatException when tpAmb is not a whole number.
                Ambiente = int.Parse(tpAmb);
                //Contingência
                Contingencia = node.SelectSingleNode("ns:ide/ns:tpEmis", nsManager).InnerText == "9";
                //Dia da Emissão
                DateTime dhEmi;
                // Only the day of the month is kept, always as two digits: day 5 gives "05" and
                // day 23 gives "23". An unparseable date gives "00".
                if (DateTime.TryParse(node.SelectSingleNode("ns:ide/ns:dhEmi", nsManager).InnerText, out dhEmi))
                {
                    if (dhEmi.Day < 10)
                    {
                        DiaEmissao = "0" + dhEmi.Day;
                    }
                    else
                    {
                        DiaEmissao = dhEmi.Day.ToString();
                    }                     
                }
                else
                {
                    DiaEmissao = "00";
                }
                //Valor Total
                ValorTotal = node.SelectSingleNode("ns:total/ns:ICMSTot/ns:vNF", nsManager).InnerText;
                //DigestValue
                digVal = this.LoadDigestValue(doc);
            }
        }


        public override string GetUrl()
        {
            string parameters = string.Empty;
            string hash = string.Empty;
            
            if (Contingencia)
            {
                // Contingency URLs (tpEmis 9) also carry the emission day, the total and the hex
                // digest value between the environment and IdToken.
                parameters = ChaveAcessoNFe + "|" + XmlVersao + "|" + Ambiente + "|" + DiaEmissao + "|" + ValorTotal + "|" + digVal + "|" + IdToken;
            }
            else
            {
                parameters = ChaveAcessoNFe + "|" + XmlVersao + "|" + Ambiente + "|" + IdToken;
            }

            // Token is appended to the parameters with no separator before hashing. For example,
            // parameters "K|2|1|1" give BaseUrl + "?p=K|2|1|1|" + the hash.
            hash = this.MakeHash(parameters + this.Token);
            return BaseUrl + "?p=" + parameters + "|" + hash;
        }
    }
}
