using System;
using System.Xml;
using Sefaz.Xml;
using Sefaz.WSRecepcaoEvento4;

namespace Sefaz.WebServices
{
    /// <summary>
    /// Representa a classe 'base' para requisições do serviço <see cref="RecepcaoEvento"/>
    /// </summary>
    public abstract class RecepcaoEvento : SefazRequisicao
    {
        /// <summary>
        /// Esta método deve retornar o código do tipo de 'evento' para a requisição em questão, segundo o manual RecepçãoEvento.
        /// </summary>
        /// <returns>Código do tipo de evento como CCE ou cancelamento.</returns>
        public abstract string TipoEvento();

        #region private

        private string _Cnpj;
        private string _Cpf;
        private string _ChaveAcessoNFe;
        private string _DataHoraEvento;
        private string _LoteId;

        #endregion

        #region protected

        /// <summary>
        /// Resposta da requisição.
        /// </summary>
        public RecepcaoEventoResposta Resposta;

        #endregion

        #region publicos

        /// <summary>
        /// CNPJ do destinatario do evento.
        /// Shared.
        /// </summary>
        public string Cnpj
        {
            get { return _Cnpj; }
            set
            {
                _Cnpj = value;

                if (_Cnpj == null)
                    _Cnpj = String.Empty;

                // Se CNPJ informado, formata.
                if (_Cnpj != String.Empty)
                {
                    // Same CNPJ normalisation as the other request classes: punctuation removed,
                    // then padded or cut to 14 characters.
                    _Cnpj = _Cnpj.Replace(".", String.Empty)
                              .Replace("-", String.Empty)
                              .Replace("/", String.Empty)
                              .Replace(" ", String.Empty);

                    _Cnpj = _Cnpj.PadLeft(14, '0');
                    _Cnpj = _Cnpj.Substring(_Cnpj.Length - 14, 14);
                }
            }
        }

        /// <summary>
        /// CPF do destinatario do evento.
        /// </summary>
        public string Cpf
        {
            get { return _Cpf; }
            set
            {
                _Cpf = value;

                if (_Cpf == null)
                    _Cpf = String.Empty;

                // Se CPF informado, formata.
                if (_Cpf != String.Empty)
                {
                    // Punctuation removed, then padded with zeros or cut to the last 11
                    // characters.
                    _Cpf = _Cpf.Replace(".", String.Empty)
                              .Replace("-", String.Empty)
                              .Replace("/", String.Empty)
                              .Replace(" ", String.Empty);

                    _Cpf = _Cpf.PadLeft(11, '0');
                    _Cpf = _Cpf.Substring(_Cpf.Length - 11, 11);
                }
            }
        }

        /// <summary>
        /// Chave de acesso da NF-e.
        /// Shared.
        /// </summary>
        public string ChaveAcessoNFe
        {
            get { return _ChaveAcessoNFe; }
            set
            {
                _ChaveAcessoNFe = value;
                if (_ChaveAcessoNFe == null)
                {
                    _ChaveAcessoNFe = String.Empty;
                }

                // Punctuation removed only, with no length rule.
                _ChaveAcessoNFe = _ChaveAcessoNFe.Replace(".", String.Empty)
                                                 .Replace(" ", String.Empty)
                                                 .Replace("-", String.Empty)
                                                 .Replace("/", String.Empty);
            }
        }

        /// <summary>
        /// Data e hora da manifestação.
        /// </summary>
        public string DataHoraEvento
        {
            get { return _DataHoraEvento; }
            set
            {
                // A null or unparsable value throws. The output carries the local UTC offset.
                _DataHoraEvento = DateTime.Parse(value).ToString("yyyy-MM-dd\\THH:mm:sszzz");
            }
        }

        /// <summary>
        /// Número de identificação do lote a ser transmitido.
        /// NÃO pode possuir mais de 15 caracteres.
        /// </summary>
        public string LoteId
        {
            get { return _LoteId; }
            set
            {
                // Rejects values longer than 15 characters and keeps the old value.
                if (value.Length > 15)
                    throw new Exception("Campo LoteId não pode possuir mais de 15 caracteres.");

                _LoteId = value;
            }
        }

        /// <summary>
        /// Sequêncial de evento para o Id.
        /// </summary>
        public int SequencialEvento { get; set; }

        /// <summary>
        /// Identificador único para o evento.
        /// </summary>
        public string EventoId
        {
            get
            {
                // The type code comes from the subclass through TipoEvento(), followed by the key
                // and a sequence of at least two digits.
                return "ID" + TipoEvento() + ChaveAcessoNFe + SequencialEvento.ToString("00");
            }
        }

        #endregion

        /// <summary>
        /// The service name passed in chooses the Sefaz.xml section used for version, URL and
        /// schema.
        /// </summary>
        public RecepcaoEvento(string ws)
            : base(ws)
        {
            Cnpj = String.Empty;
            Cpf = String.Empty;
            ChaveAcessoNFe = String.Empty;
            DataHoraEvento = DateTime.Now.ToString();
            // The lot id defaults to "1".
            LoteId = "1";
            SequencialEvento = 1;
            // Stays null until a send completes; in contingency it is never set.
            Resposta = null;
        }

        protected override string GetSignTagName()
        {
            return "infEvento";
        }

        /// <summary>
        /// Envia o XML da requisição para o webservice
        /// </summary>
        public override void SendToWebService()
        {
            // Instancia do WebService
            NFeRecepcaoEvento4 WSRecepcaoEvento = new NFeRecepcaoEvento4();
            // Atribui a URL ao objeto do WebService
            WSRecepcaoEvento.Url = WebServiceUrl;

            // Adiciona o certificado ao webservice
            if (Certificate.X509Certificate != null)
                WSRecepcaoEvento.ClientCertificates.Add(Certificate.X509Certificate);

            // Prepara o XML juntando com a mensagem de cabecalho
            XmlDocument XmlSoap = new XmlDocument();
            // Whitespace-only nodes are discarded when the signed XML is loaded for the SOAP call.
            XmlSoap.PreserveWhitespace = false;
            XmlSoap.LoadXml(Xml);

            // Envia o XML para o webservice e recebe o retorno.
            XmlNode RetornoWs = WSRecepcaoEvento.nfeRecepcaoEvento(XmlSoap.DocumentElement);

            
            // Replaced on each send with the reply to that call.
            Resposta = new RecepcaoEventoResposta(RetornoWs.OuterXml);
        }

        /// <summary>
        /// Checks only for a recipient id and an access key before the base flow. The event type is
        /// not checked here.
        /// </summary>
        protected override void SendRequest()
        {
            if ((Cnpj != String.Empty || Cpf != String.Empty) && ChaveAcessoNFe != String.Empty)
            {
                base.SendRequest();
            }
            else
                throw new Exception("Informe o CNPJ ou CPF, a chave de acesso e o tipo de manifestação para enviar o evento de manifestação.");
        }
    }
}
