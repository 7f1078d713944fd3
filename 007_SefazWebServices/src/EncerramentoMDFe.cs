/*
 * Closes an MDF-e by sending event 110112. The setters normalize CNPJ and key and reformat dates.
 * EventoId and GenerateXml assemble the eventoMDFe body, and GetSignTagName points signing at
 * infEvento. SendToWebService posts the body with an mdfeCabecMsg header and parses the reply into
 * Resposta. EnviaEncerramento checks the closing data before SendRequest runs.
 */
using Sefaz.Extensions;
using System;
using System.Runtime.InteropServices;

namespace Sefaz.WebServices
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("Sefaz.EncerramentoMDFe")]
    [ComVisible(true)]
    public class EncerramentoMDFe : SefazRequisicao
    {
        #region Propriedades

        private string _Cnpj;
        /// <summary>
        /// Uses the same normalization as the other CNPJ setters: separators removed, zero-padded,
        /// last 14 digits kept.
        /// </summary>
        public string Cnpj { get { return _Cnpj; } set { _Cnpj = value; if (_Cnpj == null) { _Cnpj = string.Empty; return; } if (_Cnpj != string.Empty) { _Cnpj = _Cnpj.Replace(".", string.Empty).Replace("-", string.Empty).Replace("/", string.Empty).Replace(" ", string.Empty); _Cnpj = _Cnpj.PadLeft(14, '0'); _Cnpj = _Cnpj.Substring(_Cnpj.Length - 14, 14); } } }

        private string _ChaveAcessoMDFe;
        public string ChaveAcessoMDFe { get { return _ChaveAcessoMDFe; } set { _ChaveAcessoMDFe = value; if (_ChaveAcessoMDFe == null) { _ChaveAcessoMDFe = string.Empty; } _ChaveAcessoMDFe = _ChaveAcessoMDFe.Replace(".", string.Empty).Replace(" ", string.Empty).Replace("-", string.Empty).Replace("/", string.Empty); } }

        private string _DataHoraEvento;
        /// <summary>
        /// DateTime.Parse uses the current culture, then the value is stored as date, 'T', time and
        /// UTC offset (for example "-03:00"). Null or unparsable input throws.
        /// </summary>
        public string DataHoraEvento { get { return _DataHoraEvento; } set { _DataHoraEvento = DateTime.Parse(value).ToString("yyyy-MM-dd\\THH:mm:sszzz"); } }

        /// <summary>
        /// Formatted with "00" in EventoId, so 1 becomes "01", while 100 keeps all three digits.
        /// </summary>
        public int SequencialEvento { get; set; }

        public string ProtocoloAutorizacao { get; set; }

        private string _DataEncerramento;
        /// <summary>
        /// Only the date part is kept, as yyyy-MM-dd.
        /// </summary>
        public string DataEncerramento { get { return _DataEncerramento; } set { _DataEncerramento = DateTime.Parse(value).ToString("yyyy-MM-dd"); } }

        public string CodigoUfEncerramento { get; set; }
        public string CodigoMunicipioEncerramento { get; set; }

        public EncerramentoMDFeResposta Resposta { get; private set; }

        #endregion

        #region Construtores

        public EncerramentoMDFe() : base("MDFeRecepcaoEvento")
        {
            Cnpj = string.Empty;
            ChaveAcessoMDFe = string.Empty;
            // DateTime.Now.ToString() and the setter's DateTime.Parse both use the current
            // culture, so this round trip succeeds. It also means DataEncerramento is never empty
            // after construction.
            DataHoraEvento = DateTime.Now.ToString();
            SequencialEvento = 1;
            DataEncerramento = DateTime.Now.ToString();
        }

        #endregion

        #region Métodos

        /// <summary>
        /// Retorna o tipo do evento
        /// </summary>
        /// <returns>Tipo do evento desejado</returns>
        public string TipoEvento()
        {
            // The same code feeds both the Id attribute and tpEvento.
            return "110112";
        }

        /// <summary>
        /// Gera o ID do evento a ser utilizado na tag do XML
        /// </summary>
        public string EventoId
        {
            get
            {
                // The Id is "ID" + "110112" + key + two-digit sequence. A 44-digit key gives 2 + 6
                // + 44 + 2 = 54 characters.
                return "ID" + TipoEvento() + this.ChaveAcessoMDFe + this.SequencialEvento.ToString("00");
            }
        }

        protected override string GetSignTagName()
        {
            // Signing targets the infEvento element, whose Id comes from EventoId.
            return "infEvento";
        }

        public override void GenerateXml()
        {
            // The indentation spaces become whitespace text nodes. SendToWebService loads the body
            // with PreserveWhitespace false, which drops them. versaoEvento reuses Versao.
            Xml = @"<?xml version=""1.0"" encoding=""UTF-8"" ?>" +
                        @"<eventoMDFe xmlns=""http://www.portalfiscal.inf.br/mdfe"" versao=""" + Versao + @""">" +
                          @"   <infEvento Id=""" + EventoId + @"""" + @">" +
                            "      <cOrgao>" + cUf + "</cOrgao>" +
                            "      <tpAmb>" + ((int)Ambiente).ToString() + "</tpAmb>" +
                            "      <CNPJ>" + Cnpj + "</CNPJ>" +
                            "      <chMDFe>" + ChaveAcessoMDFe + "</chMDFe>" +
                            "      <dhEvento>" + DataHoraEvento + "</dhEvento>" +
                            "      <tpEvento>" + TipoEvento() + "</tpEvento>" +
                            "      <nSeqEvento>" + SequencialEvento + "</nSeqEvento>" +
                            @"      <detEvento versaoEvento=""" + Versao + @""">" +
                              "         <evEncMDFe>" +
                                "            <descEvento>Encerramento</descEvento>" +
                                "            <nProt>" + ProtocoloAutorizacao + "</nProt>" +
                                "            <dtEnc>" + DataEncerramento + "</dtEnc>" +
                                "            <cUF>" + CodigoUfEncerramento + "</cUF>" +
                                "            <cMun>" + CodigoMunicipioEncerramento + "</cMun>" +
                              "         </evEncMDFe>" +
                            "      </detEvento>" +
                          "   </infEvento>" +
                        "</eventoMDFe>";
        }

        public override void SendToWebService()
        {
            // The SOAP header tells the service the UF and the data version.
            WSMDFeRecepcaoEvento.mdfeCabecMsg mdfeCabecMsg = new WSMDFeRecepcaoEvento.mdfeCabecMsg();
            mdfeCabecMsg.cUF = cUf;
            mdfeCabecMsg.versaoDados = Versao;

            WSMDFeRecepcaoEvento.MDFeRecepcaoEvento sefazService = new WSMDFeRecepcaoEvento.MDFeRecepcaoEvento();
            sefazService.mdfeCabecMsgValue = mdfeCabecMsg;

            sefazService.Url = WebServiceUrl;

            if (Certificate.X509Certificate != null)
            {
                sefazService.ClientCertificates.Add(Certificate.X509Certificate);
            }

            //Carrega a requisição
            System.Xml.XmlDocument xmlRequest = new System.Xml.XmlDocument();
            xmlRequest.XmlResolver = null;
            // Whitespace-only nodes from GenerateXml's indentation are removed when the request is
            // loaded.
            xmlRequest.PreserveWhitespace = false;
            xmlRequest.LoadXml(Xml);

            var _xmlReturn = sefazService.mdfeRecepcaoEvento(xmlRequest.DocumentElement);
            Resposta = new EncerramentoMDFeResposta(_xmlReturn.OuterXml);
        }

        /// <summary>
        /// Efetua o envio do encerramento do MDFe
        /// </summary>
        /// <returns>Resposta do envio do encerramento do MDFe</returns>
        public EncerramentoMDFeResposta EnviaEncerramento()
        {
            // CNPJ and key are not checked here. An empty one still produces a request.
            if (!string.IsNullOrEmpty(ProtocoloAutorizacao) && !string.IsNullOrEmpty(DataEncerramento) && !string.IsNullOrEmpty(CodigoUfEncerramento) && !string.IsNullOrEmpty(CodigoMunicipioEncerramento))
            {
                SendRequest();
                return Resposta;
            }
            else
            {
                throw new Exception("Informe o protocolo do manifesto, a data, UF e município do encerramento.");
            }
        }
        #endregion
    }
}
