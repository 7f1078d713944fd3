using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Xml;
using Sefaz.Extensions;

namespace Sefaz.WebServices
{
    public abstract class QRCodeNFe
    {
        public string BaseUrl { get; set; }
        public string Token { get; set; }
        public int IdToken { get; set; }

        /// <summary>
        /// Clear is abstract and is called from this constructor, so an override runs before the
        /// derived constructor body. It must not depend on state set there.
        /// </summary>
        public QRCodeNFe()
        {
            Clear();
        }

        public abstract void Clear();

        
        /// <summary>
        ///  Faz o calculo do SHA1 em uma string, e retorna o valor em uma string Hexadecimal.
        /// </summary>
        protected string MakeHash(string parameters)
        {
            // Uppercase hex of the SHA-1 of the UTF-8 bytes, always 40 characters long.
            using (SHA1Managed sha1Managed = new SHA1Managed())
            {
                byte[] hashBytes = sha1Managed.ComputeHash(Encoding.UTF8.GetBytes(parameters));
                StringBuilder builder = new StringBuilder(hashBytes.Length * 2);
                foreach (byte item in hashBytes)
                {
                    builder.Append(item.ToString("X2"));
                }
                return builder.ToString();
            }
        }        

        protected string LoadDigestValue(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return LoadDigestValue(doc);
        }

        protected string LoadDigestValue(XmlDocument doc)
        {
            // Exactly one DigestValue is required. None or several give an empty string, which
            // then goes into the URL unchanged.
            XmlNodeList nodeList = doc.GetElementsByTagName("DigestValue");
            if (nodeList.Count == 1)
            {
                // The Base64 text is hex-encoded character by character, not decoded first: "ab"
                // gives "6162".
                return nodeList[0].InnerText.EncodeToHex();
            }
            return string.Empty;
        }

        /// <summary>
        /// Carrega os dados a partir de um DFe assinado, no caso de uma NFe usar o método LoadFromXml.
        /// </summary>
        public abstract void LoadFromXml(string xml);

        /// <summary>
        /// Gera o QRCode.
        /// </summary>
        public abstract string GetUrl();

        public abstract string Versao();
    }
}
