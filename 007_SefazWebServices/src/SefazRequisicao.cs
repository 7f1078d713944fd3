using System;
using System.Xml;
using Sefaz.Certificates;
using System.IO;
using Sefaz.Xml;

namespace Sefaz.WebServices
{
    /// <summary>
    /// Representa a classe 'base' para requisições aos webservices da Sefaz de todos os estados.
    /// </summary>
    public abstract class SefazRequisicao : WebServiceRequest
    {
        // Listas de arquivos XML
        protected XmlFile XmlSefaz;

        /// <summary>
        /// Service name used as a path segment and as the "webservice" filter in Sefaz.xml.
        /// </summary>
        protected string XmlWebService;

        #region private

        private string _Uf;
        private string _cUf;
        private string _Versao;
        private string _VersaoWS;
        private string _WebServiceUrl;
        private string _CertificadoNumeroSerie;
        private string _Apelido;
        private bool _XmlCarregado;

        #endregion

        #region publicos

        /// <summary>
        /// UF do emitente.
        /// Shared.
        /// </summary>
        public string Uf
        {
            get { return _Uf; }
            set
            {
                _Uf = value;

                if (_Uf == null)
                    _Uf = string.Empty;

                // Trimmed and upper-cased because it becomes part of lookup paths and is matched
                // against the uf filter.
                _Uf = _Uf.Trim().ToUpper();
            }
        }

        /// <summary>
        /// Código do estado - tabela do IBGE.
        /// </summary>
        public string cUf
        {
            get { return _cUf; }
            set
            {
                _cUf = value;
            }
        }

        /// <summary>
        /// Versão do documento fiscal.
        /// Shared.
        /// </summary>
        public string Versao
        {
            get { return _Versao; }
            set
            {
                _Versao = value;
            }
        }

        public string VersaoWS
        {
            get { return _VersaoWS; }
            set
            {
                _VersaoWS = value;
            }
        }

        /// <summary>
        /// Endereço do WebService da SEFAZ ao qual a requisição será efetuada.
        /// Shared.
        /// </summary>
        public string WebServiceUrl
        {
            get { return _WebServiceUrl; }
            set
            {
                _WebServiceUrl = value;
            }
        }

        /// <summary>
        /// Número de serie do certificado digital utilizado na assinatura da requisição.
        /// </summary>
        public string CertificadoNumeroSerie
        {
            get { return _CertificadoNumeroSerie; }
            set
            {
                // Setting the serial immediately searches for the certificate, even when the
                // serial is empty.
                _CertificadoNumeroSerie = value;
                if (_CertificadoNumeroSerie == null)
                    _CertificadoNumeroSerie = string.Empty;

                // Buscar o certificado.
                Certificate.X509Certificate = CertificateManager.SearchBySerialNumber(_CertificadoNumeroSerie);
            }
        }

        /// <summary>
        /// Situação do sistema do destinatário em relação ao ambiente.
        /// </summary>
        public Ambiente Ambiente { get; set; }

        /// <summary>
        /// Flag que informa se tem que realizar contingência.
        /// </summary>
        public bool Contingencia { get; set; }

        /// <summary>
        /// Apelido do webservice.
        /// </summary>
        public string Apelido
        {
            get { return _Apelido; }
            set
            {
                _Apelido = value;
                if (_Apelido == null)
                    _Apelido = string.Empty;

                // Upper-cased here, but the apelido filter compares values exactly, so the
                // attribute in Sefaz.xml must also be upper case to match.
                _Apelido = _Apelido.ToUpper();
            }
        }
        #endregion

        #region Constructors
        public SefazRequisicao(string webservice)
        {
            XmlSefaz = new XmlFile();

            // The relative path resolves against the process working directory. Without the file
            // the configuration stays empty and every lookup returns null.
            if (File.Exists("./Sefaz.xml"))
                XmlSefaz.loadFromFile("./Sefaz.xml");

            XmlWebService = webservice;

            // estadoPadrao is looked up with Uf already "RS", so RS-specific paths are searched
            // first. Apelido and Versao are still unset at this point, so nodes that filter on
            // them do not match.
            Uf = "RS";
            string estado = BuscaEstadoPadrao();
            if (estado != null && estado != String.Empty)
                Uf = estado;

            // CarregaXmlSefaz runs on the first SendRequest, after callers have had a chance to
            // set Uf and Apelido.
            _XmlCarregado = false;
        }
        #endregion

        #region Metodos

        /// <summary>
        /// Busca a estado padrão a ser utilizado
        /// </summary>
        /// <returns>Estado padrão procurado no Xml</returns>
        public string BuscaEstadoPadrao()
        {
            return BuscaValorChaveSefaz("estadoPadrao");
        }

        /// <summary>
        /// Busca a chave de schema procurada no Xml
        /// </summary>
        /// <returns>Chave de schema solicitada</returns>
        public string BuscaSchema()
        {
            return BuscaValorChaveSefaz("schema");
        }

        /// <summary>
        /// Busca determinada chave no arquivo xml de configurações conforme definição do webservice e UF
        /// </summary>
        /// <param name="chave">Chave a ser procurada no Xml</param>
        /// <returns>Valor da chave informada</returns>
        public string BuscaValorChaveSefaz(string chave)
        {
            // Desta forma, a busca pelas chaves obedece a ordem de prioridade.
            string[] caminhos = new string[]
            {
                "/#sefaz/#estados/#" + Uf + "/#" + XmlWebService + "/#" + chave,
                "/#sefaz/#ws/#" + Uf + "/#" + XmlWebService + "/#" + chave,
                "/#sefaz/#estados/#" + Uf + "/#" + chave,
                "/#sefaz/#ws/#" + Uf + "/#" + chave,
                "/#sefaz/#estados/#" + XmlWebService + "/#" + chave,
                "/#sefaz/#ws/#" + XmlWebService + "/#" + chave,
                "/#sefaz/#estados/#" + chave,
                "/#sefaz/#ws/#" + chave,
                "/#sefaz/#" + chave,
            };

            // Paths go from most specific to most general, and the first node that passes the
            // filters wins. For Uf "SC", "url" is tried first at
            // "/#sefaz/#estados/#SC/#<service>/#url". Returns null when nothing matches.
            foreach (string caminho in caminhos)
            {
                // Busca todos os nós
                foreach (XmlNode nodeTmp in XmlSefaz.getAllTags(caminho))
                {
                    // Verifica se o nó possui os filtros desejados.
                    if (ValidaFiltros(nodeTmp))
                    {
                        return nodeTmp.InnerText;
                    }
                }
            }

            return null;
        }

        #region Validação

        /// <summary>
        /// Attribute names are matched case-insensitively and values case-sensitively. Unknown
        /// attributes are ignored, and a node with no attributes always passes.
        /// </summary>
        private bool ValidaFiltros(XmlNode node)
        {
            foreach (XmlAttribute attrTmp in node.Attributes)
            {
                // Filtro apelido
                if (attrTmp.Name.ToLower() == "apelido")
                {
                    if (Apelido != attrTmp.Value)
                        return false;
                }

                // Filtro webservice
                if (attrTmp.Name.ToLower() == "webservice")
                {
                    if (XmlWebService != attrTmp.Value)
                        return false;
                }

                // Filtro UF
                if (attrTmp.Name.ToLower() == "uf")
                {
                    // The uf attribute is a comma-separated list. uf="RS,SC" with Uf "SC" gives
                    // ",RS,SC,", which contains ",SC,", so it passes. A space after a comma stops
                    // the match.
                    if (("," + attrTmp.Value + ",").IndexOf("," + Uf + ",") < 0)
                        return false;
                }

                // Filtro versao
                if (attrTmp.Name.ToLower() == "versao")
                {
                    if (Versao != attrTmp.Value)
                        return false;
                }

                // Filtro ambiente
                if (attrTmp.Name.ToLower() == "ambiente")
                {
                    // Compared with the numeric code of Ambiente, not its name.
                    if (((int)Ambiente).ToString() != attrTmp.Value)
                        return false;
                }
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Efetua a leitura das chaves no Xml para a realização de uma requisição.
        /// </summary>
        public virtual void CarregaXmlSefaz()
        {
            // Busca informações no Xml
            Versao = BuscaValorChaveSefaz("versao");
            // Falls back to Versao when no separate service version is configured.
            VersaoWS = BuscaValorChaveSefaz("versao_ws");

            if (VersaoWS == null || VersaoWS == String.Empty)
                VersaoWS = Versao;

            // A missing or non-numeric ambiente throws. Numbers outside the enum are still cast.
            string amb = BuscaValorChaveSefaz("ambiente");

            int valor = 0;
            // Se valor numérico
            if (int.TryParse(amb, out valor))
            {
                Ambiente = (Ambiente)valor;
            }
            else
            {
                throw new Exception("Ambiente inválido.");
            }

            // This assignment triggers the certificate search through the property setter.
            CertificadoNumeroSerie = BuscaValorChaveSefaz("certificado");
            cUf = BuscaValorChaveSefaz("cUF");
            WebServiceUrl = BuscaValorChaveSefaz("url");

            // Loaded only once per instance. Later changes to Uf or Apelido do not reload the
            // keys.
            _XmlCarregado = true;
        }

        protected override string GetSchemaPath()
        {
            return BuscaSchema();
        }

        /// <summary>
        /// Gera o lote quando necessario
        /// </summary>
        protected virtual void GerarLote()
        {
            // Método virtual, se for o caso, deve ser implementado na classe descendente
            // que necessite da geração de lote.
        }

        /// <summary>
        /// The order is: load config, check the required keys, generate, sign, validate and send.
        /// Validation runs on the already signed XML. In contingency every step except the send
        /// runs.
        /// </summary>
        protected override void SendRequest()
        {
            // Se o XML não foi carregado.
            if (!_XmlCarregado)
                CarregaXmlSefaz();

            // URL, Versao and cUf are all required; otherwise it throws before generating
            // anything.
            if (WebServiceUrl != null && WebServiceUrl != string.Empty && Versao != null && Versao != string.Empty && cUf != null && cUf != string.Empty)
            {
                // Se certificado informado não é valido.
                if (!Certificate.ValidateCertificate())
                {
                    // Exibe janela de busca de certificados.
                    Certificate.X509Certificate = CertificateManager.SearchManually();
                }

                // Montagem do XML.
                GenerateXml();
                // Assinatura do XML.
                SignXml();

                // Validação do schema do XML
                SchemaValidator Validator = ValidateXml();

                // Se XML inválido
                if (!Validator.IsValid)
                {
                    string strErrors = string.Empty;

                    foreach (GalveTix.Exceptions.ValidationExceptionItem errorTmp in Validator.Errors)
                    {
                        strErrors += errorTmp.ToString() + Environment.NewLine;
                    }

                    // The exception carries the validator's error list.
                    throw (new ValidationException(Validator.Errors));
                }

                // Se utilizar lote
                GerarLote();

                // Se não está em contingencia
                if (!Contingencia)
                {
                    // Envio para o webservice
                    SendToWebService();
                }
            }
            else
            {
                throw new Exception("WebService não está configurado");
            }
        }
        #endregion
    }
}
