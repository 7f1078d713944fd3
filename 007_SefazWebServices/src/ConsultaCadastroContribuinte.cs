using System;
using System.Xml;
using Sefaz.Xml;
using Sefaz.WSRecepcaoEvento;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Sefaz.WebServices
{
    /// <summary>
    /// Classe para consulta de cadastro de contribuinte.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("Sefaz.ConsultaCadastroContribuinte")]
    [ComVisible(true)]
    public class ConsultaCadastroContribuinte : SefazRequisicao
    {
        #region private

        private string _Cnpj;
        private string _Cpf;
        private string _InscricaoEstadual;

        #endregion

        #region publicos

        /// <summary>
        /// CNPJ do emitente.
        /// Obrigatório se o consulta utilizar CNPJ.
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
        /// CPF do emitente.
        /// Obrigatório se a consulta utilizar CPF.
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

                    _Cpf = _Cpf.PadLeft(11, '0');
                    _Cpf = _Cpf.Substring(_Cpf.Length - 11, 11);
                }
            }
        }

        /// <summary>
        /// Inscrição estadual.
        /// Obrigatório se a consulta utiliza Inscrição Estadual.
        /// </summary>
        public string InscricaoEstadual
        {
            get { return _InscricaoEstadual; }
            set
            {
                _InscricaoEstadual = value;

                // Null becomes empty, so the empty checks in GenerateXml and EnviaConsulta hold.
                if (_InscricaoEstadual == null)
                    _InscricaoEstadual = String.Empty;

                // Formata a inscrição estadual.
                _InscricaoEstadual = _InscricaoEstadual.Replace(".", String.Empty)
                                                        .Replace("-", String.Empty)
                                                        .Replace("/", String.Empty)
                                                        .Replace(" ", String.Empty);
            }
        }

        /// <summary>
        /// Resultado da consulta ao webservice.
        /// Obs: Antes de obter este resultado é necessário chamar o método <see cref="EnviaConsulta"/>
        /// </summary>
        public ConsultaCadastroContribuinteResposta Resposta { get; private set; }

        #endregion

        #region Construtores

        /// <summary>
        /// "CadConsultaCadastro" is the service name used for lookups in Sefaz.xml.
        /// </summary>
        public ConsultaCadastroContribuinte()
            : base("CadConsultaCadastro")
        {
            Cnpj = String.Empty;
            Cpf = String.Empty;
            InscricaoEstadual = String.Empty;
        }
        #endregion

        #region Metodos

        public override void GenerateXml()
        {
            // This uses the state letters (Uf), not the numeric cUf. Only one id is written, with
            // IE first, then CNPJ, then CPF; when several are filled, the others are ignored.
            Xml = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                  "<ConsCad xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + Versao + "\">" +
                  "<infCons>" +
                  "<xServ>CONS-CAD</xServ>" +
                  "<UF>" + Uf + "</UF>";

            // Se inscrição estadual preenchida
            if (InscricaoEstadual != String.Empty)
                Xml += "<IE>" + InscricaoEstadual + "</IE>";
            // Se CNPJ preenchido
            else if (Cnpj != String.Empty)
                Xml += "<CNPJ>" + Cnpj + "</CNPJ>";
            // Se CPF preenchido
            else if (Cpf != String.Empty)
                Xml += "<CPF>" + Cpf + "</CPF>";

            Xml += "</infCons></ConsCad>";
        }

        /// <summary>
        /// Envia o XML da requisição para o webservice
        /// </summary>
        public override void SendToWebService()
        {
            // Assigned by whichever client version is selected below.
            XmlNode RetornoWs;

            // Se versão do webservice for 4 ou superior
            if (float.Parse(VersaoWS, CultureInfo.InvariantCulture) >= 4)
            {
                // Cria uma instancia do WebService
                Sefaz.CadConsultaCadastro4.CadConsultaCadastro4 WSCadConsulta = new Sefaz.CadConsultaCadastro4.CadConsultaCadastro4();
               
                // Atribui a URL ao objeto do WebService
                WSCadConsulta.Url = WebServiceUrl;

                // Adiciona o certificado ao webservice
                if (Certificate.X509Certificate != null)
                    WSCadConsulta.ClientCertificates.Add(Certificate.X509Certificate);

                // Prepara o XML juntando com a mensagem de cabecalho
                XmlDocument XmlSoap = new XmlDocument();
                XmlSoap.PreserveWhitespace = false;
                XmlSoap.LoadXml(Xml);

                // The version 4 client takes no cUF or versaoDados header.
                RetornoWs = WSCadConsulta.consultaCadastro(XmlSoap.DocumentElement);
            }
            else
            {
                // Cabecalho do XML
                Sefaz.CadConsultaCadastro2.nfeCabecMsg Cabecalho = new Sefaz.CadConsultaCadastro2.nfeCabecMsg();
                // The version 2 service needs the header, so cUf and Versao must be loaded.
                Cabecalho.cUF = cUf;
                Cabecalho.versaoDados = Versao;

                // Cria uma instancia do WebService
                Sefaz.CadConsultaCadastro2.CadConsultaCadastro2 WSCadConsulta = new Sefaz.CadConsultaCadastro2.CadConsultaCadastro2();
                WSCadConsulta.nfeCabecMsgValue = Cabecalho;
                // Atribui a URL ao objeto do WebService
                WSCadConsulta.Url = WebServiceUrl;

                // Adiciona o certificado ao webservice
                if (Certificate.X509Certificate != null)
                    WSCadConsulta.ClientCertificates.Add(Certificate.X509Certificate);

                // Prepara o XML juntando com a mensagem de cabecalho
                XmlDocument XmlSoap = new XmlDocument();
                XmlSoap.PreserveWhitespace = false;
                XmlSoap.LoadXml(Xml);

                RetornoWs = WSCadConsulta.consultaCadastro2(XmlSoap.DocumentElement);
            }

            // The reply from either client version is parsed the same way.
            Resposta = new ConsultaCadastroContribuinteResposta(RetornoWs.OuterXml);
        }

        /// <summary>
        /// Executa a consulta de cadastro
        /// </summary>
        /// <returns>Resultado da consulta.</returns>
        public ConsultaCadastroContribuinteResposta EnviaConsulta()
        {
            // At least one of IE, CNPJ or CPF is required; otherwise it throws before any config
            // is loaded.
            if (Cnpj != String.Empty || Cpf != String.Empty || InscricaoEstadual != String.Empty)
            {
                SendRequest();

                return Resposta;
            }
            else
                throw new Exception("Informe o CNPJ, CPF ou IE do cadastro a consultar.");
        }

        #endregion
    }
}
