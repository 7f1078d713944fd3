using System;
using System.Runtime.InteropServices;
using System.Xml;
using Sefaz.Xml;
using Sefaz.WSRecepcaoEvento;


namespace Sefaz.WebServices
{
    /// <summary>
    /// Classe para construção da requisição de consulta ao serviço de manifestação do destinatario <see cref="RecepcaoEvento"/>
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("Sefaz.ManifestacaoDestinatario")]
    [ComVisible(true)]
    public class ManifestacaoDestinatario : SefazRequisicao
    {
        #region private

        private string _Cnpj;
        private string _Cpf;
        private string _ChaveAcessoNFe;
        private string _DataHoraEvento;
        private string _LoteId;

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
                    // Removes the usual CNPJ punctuation, so "12.345.678/0001-90" becomes
                    // "12345678000190". Other characters are kept as they are.
                    _Cnpj = _Cnpj.Replace(".", String.Empty)
                              .Replace("-", String.Empty)
                              .Replace("/", String.Empty)
                              .Replace(" ", String.Empty);

                    // Together with the next line this forces exactly 14 characters. "123" becomes
                    // "00000000000123", and a longer value keeps only its last 14 characters.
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
                    _Cpf = _Cpf.Replace(".", String.Empty)
                              .Replace("-", String.Empty)
                              .Replace("/", String.Empty)
                              .Replace(" ", String.Empty);

                    // Together with the next line this forces exactly 11 characters. Shorter input
                    // is padded with leading zeros, and longer input keeps only its last 11
                    // characters.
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

                // The access key only has its punctuation removed. There is no padding or length
                // check, and null becomes an empty string.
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
                // Parsing uses the current culture, and a null or unparsable value throws. The
                // stored text looks like "yyyy-MM-ddTHH:mm:ss" followed by the local UTC offset,
                // such as "-03:00".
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
                // A value longer than 15 characters throws and leaves the previous LoteId
                // unchanged.
                if (value.Length > 15)
                    throw new Exception("Campo LoteId não pode possuir mais de 15 caracteres.");

                _LoteId = value;
            }
        }

        /// <summary>
        /// Tipo da manifestação.
        /// </summary>
        public TipoEventoManifestacao TipoManifestacao { get; set; }

        /// <summary>
        /// Sequêncial de evento para o Id.
        /// </summary>
        public int SequencialEvento { get; set; }

        /// <summary>
        /// Justificativa da manifestação.
        /// Obs: Quando tipo <see cref="TipoEventoManifestacao.OperacaoNaoRealizada"/> é obrigatório, e deve 
        /// possuir de 15 a 255 caracteres.
        /// </summary>
        public string Justificativa { get; set; }

        /// <summary>
        /// Resposta do serviço de manifestação de destinatário.
        /// </summary>
        public ManifestacaoDestinatarioResposta Resposta { get; private set; }

        /// <summary>
        /// Identificador único para o evento.
        /// </summary>
        public string EventoId
        {
            get
            {
                // This builds "ID" + the numeric event type + the access key + the sequence padded
                // to at least two digits. Sequence 1 gives "01", and 100 gives "100". infEvento is
                // signed under this Id.
                return "ID" + ((int)TipoManifestacao).ToString() + ChaveAcessoNFe + SequencialEvento.ToString("00");
            }
        }

        #endregion

        #region Construtor

        /// <summary>
        /// "RecepcaoEvento" is the service name used to pick sections and filters in Sefaz.xml.
        /// </summary>
        public ManifestacaoDestinatario()
            : base("RecepcaoEvento")
        {
            Cnpj = String.Empty;
            Cpf = String.Empty;
            ChaveAcessoNFe = String.Empty;
            // Current local time, turned into text and parsed back with the same culture, so
            // fractions of a second are dropped.
            DataHoraEvento = DateTime.Now.ToString();
            // The lot id starts empty here, unlike RecepcaoEvento, which starts with "1".
            LoteId = string.Empty;
            TipoManifestacao = TipoEventoManifestacao.Indefinido;
            SequencialEvento = 1;
            Justificativa = String.Empty;
        }
        #endregion

        #region Metodos

        /// <summary>
        /// Only one recipient id is written: CNPJ when filled, otherwise CPF. xJust appears only
        /// when Justificativa is not empty.
        /// </summary>
        public override void GenerateXml()
        {
            Xml =   "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                    "<envEvento xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + Versao + "\">" +
                    "   <idLote>" + LoteId + "</idLote>" +
                    "   <evento xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + Versao + "\">" +
                    "       <infEvento Id=\"" + EventoId + "\">" +
                    "           <cOrgao>" + cUf + "</cOrgao>" +
                    "           <tpAmb>" + ((int)Ambiente).ToString() + "</tpAmb>";

            if (Cnpj != string.Empty)
                Xml += "           <CNPJ>" + Cnpj + "</CNPJ>";
            else if (Cpf != string.Empty)
                Xml += "           <CPF>" + Cpf + "</CPF>";

            Xml +=  "           <chNFe>" + ChaveAcessoNFe + "</chNFe>" +
                    "           <dhEvento>" + DataHoraEvento + "</dhEvento>" +
                    "           <tpEvento>" + ((int)TipoManifestacao).ToString() + "</tpEvento>" +
                    "           <nSeqEvento>" + SequencialEvento + "</nSeqEvento>" +
                    "           <verEvento>" + Versao + "</verEvento>" +
                    "           <detEvento versao=\"" + Versao + "\">" +
                    "               <descEvento>" + DescricaoManifestacao(TipoManifestacao) + "</descEvento>";

            // An empty Justificativa leaves xJust out entirely.
            if (Justificativa != string.Empty)
                Xml += "               <xJust>" + System.Security.SecurityElement.Escape(Justificativa) + "</xJust>";

            Xml +=  "           </detEvento>" +
                    "       </infEvento>" +
                    "   </evento></envEvento>";
        }

        /// <summary>
        /// Retorna a descrição do tipo de manifestação.
        /// </summary>
        /// <param name="tipoManifestacao"></param>
        /// <returns></returns>
        public static string DescricaoManifestacao(TipoEventoManifestacao tipoManifestacao)
        {
            // Indefinido and any unlisted value give an empty description.
            switch (tipoManifestacao)
            {
                case TipoEventoManifestacao.ConfirmacaoOperacao:
                    return "Confirmacao da Operacao";
                case TipoEventoManifestacao.CienciaOperacao:
                    return "Ciencia da Operacao";
                case TipoEventoManifestacao.DesconhecimentoOperacao:
                    return "Desconhecimento da Operacao";
                case TipoEventoManifestacao.OperacaoNaoRealizada:
                    return "Operacao nao Realizada";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// SignXml signs the infEvento element, whose Id is EventoId.
        /// </summary>
        protected override string GetSignTagName()
        {
            return "infEvento";
        }

        /// <summary>
        /// Envia o XML da requisição para o webservice
        /// </summary>
        public override void SendToWebService()
        {
            // Cabecalho do XML
            nfeCabecMsg Cabecalho = new nfeCabecMsg();

            Cabecalho.cUF = cUf;
            Cabecalho.versaoDados = Versao;

            // Instancia do WebService
            WSRecepcaoEvento.RecepcaoEvento WSRecepcaoEvento = new WSRecepcaoEvento.RecepcaoEvento();
            // This service version takes cUF and versaoDados in a SOAP header, so cUf and Versao
            // must already be loaded.
            WSRecepcaoEvento.nfeCabecMsgValue = Cabecalho;
            // Atribui a URL ao objeto do WebService
            WSRecepcaoEvento.Url = WebServiceUrl;

            // Adiciona o certificado ao webservice
            if (Certificate.X509Certificate != null)
                WSRecepcaoEvento.ClientCertificates.Add(Certificate.X509Certificate);

            // Prepara o XML juntando com a mensagem de cabecalho
            XmlDocument XmlSoap = new XmlDocument();
            // With whitespace not preserved, the indentation spaces from GenerateXml are dropped
            // when loading.
            XmlSoap.PreserveWhitespace = false;
            XmlSoap.LoadXml(Xml);

            // Envia o XML para o webservice e recebe o retorno.
            XmlNode RetornoWs = WSRecepcaoEvento.nfeRecepcaoEvento(XmlSoap.DocumentElement);

            // Each send replaces Resposta with the reply to that call.
            Resposta = new ManifestacaoDestinatarioResposta(RetornoWs.OuterXml);
        }

        /// <summary>
        /// Faz o envio da manifestação para a sefaz.
        /// </summary>
        /// <returns>Resultado da consulta.</returns>
        public ManifestacaoDestinatarioResposta EnviaManifestacao()
        {
            // Requires CNPJ or CPF, the access key and a manifestation type other than Indefinido;
            // otherwise it throws before anything is loaded, signed or sent. In contingency no
            // send happens, so Resposta keeps its previous value, which is null on a new instance.
            if ((Cnpj != String.Empty || Cpf != String.Empty) && ChaveAcessoNFe != String.Empty && TipoManifestacao != TipoEventoManifestacao.Indefinido)
            {
                SendRequest();

                return Resposta;
            }
            else
                throw new Exception("Informe o CNPJ ou CPF, a chave de acesso e o tipo de manifestação para enviar o evento de manifestação.");
        }

        #endregion
    }
}
