using System;
using System.Xml;

namespace Sefaz.WebServices
{
    /// <summary>
    /// Representa a resposta de uma requisição para algum webservice da sefaz.
    /// </summary>
    public class WebServiceResponse
    {

        /// <summary>
        /// Resposta do webservice em xml.
        /// </summary>
        public string Xml { get; private set; }

        /// <summary>
        /// Construtor
        /// </summary>
        /// <param name="response">Resposta do webservice em xml.</param>
        public WebServiceResponse(string response)
        {
            // The reply is stored exactly as received.
            Xml = response;
        }

        /// <summary>
        /// Construtor
        /// </summary>
        /// <param name="response">Nó do XML retornado pelo webservice.</param>
        public WebServiceResponse(XmlNode response)
        {
            // Verifica se o retorno possui algum valor.
            if (response != null)
            {
                // Stores the whole node, including its own tag.
                Xml = response.OuterXml;
            }
            else
            {
                // A null node gives an empty string, so Xml is never null on this path.
                Xml = String.Empty;
            }
        }   

    }
}
