using System;
using System.Collections.Generic;
using GalveTix.General;

namespace GalveTix.Exceptions
{
    /// <summary>
    /// Thrown when the web service answers with coded messages other than success.
    /// </summary>
    public class WebServiceException : Exception
    {
        public List<WebServiceExceptionItem> errors { get; private set; }

        public WebServiceException(string message)
            : base(message)
        {
            errors = new List<WebServiceExceptionItem>();
        }
    }

    /// <summary>
    /// One MensagemRetorno of the reply. The values are copied when built, because the XmlFile
    /// passed in is a cursor that moves on to the next message.
    /// </summary>
    public class WebServiceExceptionItem
    {
        public string Codigo { get; private set; }
        public string Mensagem { get; private set; }
        public string Correcao { get; private set; }

        public WebServiceExceptionItem(XmlFile mensagemRetorno)
        {
            Codigo = mensagemRetorno.getTagText("#Codigo");
            Mensagem = mensagemRetorno.getTagText("#Mensagem");
            Correcao = mensagemRetorno.getTagText("#Correcao");
        }

        public override string ToString()
        {
            return Codigo + " - " + Mensagem;
        }
    }
}
