/*
 * Requests the download of one NF-e by its access key. The requester is identified by CNPJ, or by
 * CPF when no CNPJ is set. The property setters normalize the identifiers, GenerateXml builds the
 * downloadNFe body, SendToWebService posts it with a cUF and version header, and the reply is
 * parsed into Resposta. EnviaConsulta validates the inputs before SendRequest runs.
 */
using System;
using System.Runtime.InteropServices;

namespace Sefaz.WebServices
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("Sefaz.DownloadNfeXml")]
    [ComVisible(true)]
    public class DownloadNFeXml : SefazRequisicao
    {
        #region Propriedades

        private string _Cnpj;
        /// <summary>
        /// Strips '.', '-', '/' and spaces, left-pads with zeros to 14, then keeps the last 14. For
        /// example, "12.345.678/0001-95" becomes "12345678000195", "123" becomes "00000000000123",
        /// and a 15-digit input loses its first digit. Null becomes empty.
        /// </summary>
        public string Cnpj { get { return _Cnpj; } set { _Cnpj = value; if (_Cnpj == null) { _Cnpj = string.Empty; return; } if (_Cnpj != string.Empty) { _Cnpj = _Cnpj.Replace(".", string.Empty).Replace("-", string.Empty).Replace("/", string.Empty).Replace(" ", string.Empty); _Cnpj = _Cnpj.PadLeft(14, '0'); _Cnpj = _Cnpj.Substring(_Cnpj.Length - 14, 14); } } }

        private string _Cpf;
        /// <summary>
        /// Works like Cnpj but to 11 digits, so "123.456.789-09" becomes "12345678909" and "42"
        /// becomes "00000000042".
        /// </summary>
        public string Cpf { get { return _Cpf; } set { _Cpf = value; if (_Cpf == null) { _Cpf = string.Empty; return; } if (_Cpf != string.Empty) { _Cpf = _Cpf.Replace(".", string.Empty).Replace("-", string.Empty).Replace("/", string.Empty).Replace(" ", string.Empty); _Cpf = _Cpf.PadLeft(11, '0'); _Cpf = _Cpf.Substring(_Cpf.Length - 11, 11); } } }

        private string _ChaveAcessoNFe;
        /// <summary>
        /// Only separators are removed. There is no padding or length check, so a mistyped key
        /// reaches the service unchanged.
        /// </summary>
        public string ChaveAcessoNFe { get { return _ChaveAcessoNFe; } set { _ChaveAcessoNFe = value; if (_ChaveAcessoNFe == null) { _ChaveAcessoNFe = string.Empty; } _ChaveAcessoNFe = _ChaveAcessoNFe.Replace(".", string.Empty).Replace(" ", string.Empty).Replace("-", string.Empty).Replace("/", string.Empty); } }

        public DownloadNFeXmlResposta Resposta { get; private set; }
        #endregion

        #region Construtores

        public DownloadNFeXml() : base("NFeDownloadNF")
        {
            Cnpj = string.Empty;
            Cpf = string.Empty;
            ChaveAcessoNFe = string.Empty;
        }

        #endregion

        #region Métodos

        public override void GenerateXml()
        {
            // tpAmb is the integer value of the Ambiente enum.
            Xml = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                        "<downloadNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + Versao + "\">" +
                            "<tpAmb>" + ((int)Ambiente).ToString() + "</tpAmb>" +
                            "<xServ>DOWNLOAD NFE</xServ>";
            // CNPJ wins when both are set, and the CPF is then left out of the request.
            if (Cnpj != string.Empty)
            {
                Xml += "<CNPJ>" + Cnpj + "</CNPJ>";
            }
            else if (Cpf != string.Empty)
            {
                Xml += "<CPF>" + Cpf + "</CPF>";
            }
            
            // The key is concatenated as stored, after separator removal.
            Xml +=      "<chNFe>" + ChaveAcessoNFe + "</chNFe>" +
                        "</downloadNFe>";
        }

        public override void SendToWebService()
        {
            NfeDownloadNF.nfeCabecMsg nfeCabecMsg = new NfeDownloadNF.nfeCabecMsg();
            nfeCabecMsg.cUF = cUf;
            nfeCabecMsg.versaoDados = Versao;

            NfeDownloadNF.NfeDownloadNF sefazService = new NfeDownloadNF.NfeDownloadNF();
            sefazService.nfeCabecMsgValue = nfeCabecMsg;

            sefazService.Url = WebServiceUrl;

            if (Certificate.X509Certificate != null)
            {
                sefazService.ClientCertificates.Add(Certificate.X509Certificate);
            }

            //Carrega a requisição
            System.Xml.XmlDocument xmlRequest = new System.Xml.XmlDocument();
            xmlRequest.XmlResolver = null;
            xmlRequest.PreserveWhitespace = false;
            xmlRequest.LoadXml(Xml);

            // A response is stored only when the call returns. Service or transport errors
            // propagate to the caller.
            var _xmlReturn = sefazService.nfeDownloadNF(xmlRequest.DocumentElement);
            Resposta = new DownloadNFeXmlResposta(_xmlReturn.OuterXml);
        }

        /// <summary>
        /// Efetua a consulta para download do xml da NFe
        /// </summary>
        /// <returns>Resposta da consulta para download do xml da NFe</returns>
        public DownloadNFeXmlResposta EnviaConsulta()
        {
            // At least one identifier and a non-empty key are required. Otherwise nothing is sent
            // and an exception is thrown.
            if ((Cnpj != string.Empty || Cpf != string.Empty) && ChaveAcessoNFe != string.Empty)
            {
                SendRequest();
                return Resposta;
            }
            else
            {
                throw new Exception("Informe o CNPJ ou CPF e a chave de acesso da nota fiscal a consultar.");
            }
        }
        #endregion
    }
}
