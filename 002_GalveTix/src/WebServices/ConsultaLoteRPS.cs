/*
 * Sends an NFS-e batch status query and reads the answer, through the template methods of
 * WebServiceModelNotaFiscal. UpdateData loads the provider's CNPJ, company name, municipal
 * registration and protocol from the database. GenerateXml and GetXmlName read those fields, so
 * UpdateData has to run before them. CallWebService sends the request with the issuer certificate.
 * ReadReturnedXml fills the batch situation, note link, verification code and RPS status that the
 * public properties expose.
 */
using System;
using GalveTix.General;

namespace GalveTix.WebServices
{
    class ConsultaLoteRPS : WebServiceModelNotaFiscal
    {
        public string DanfseURI { get { return _linkDanfse; } }
        public string CodigoVerificacao { get { return _codigoVerificacao; } }
        public int SituacaoLoteRps { get { return _situacaoLoteRps; } }
        public StatusRps StatusRps { get; private set; }

        private string _linkDanfse = string.Empty;
        private string _codigoVerificacao = string.Empty;

        private string cnpjPrestador;
        private string razaoSocialPrestador;
        private string inscricaoMunicipalPrestador;
        private string protocolo;
        private int _situacaoLoteRps;

        public ConsultaLoteRPS()
        {
        }

        /// <summary>
        /// The client authenticates with the issuer's certificate and sends the header from
        /// GetXmlHeader next to the request body.
        /// </summary>
        protected override string CallWebService(string xml)
        {
            wsConsultaLoteRPS.ConsultaLoteRPS wscli = new wsConsultaLoteRPS.ConsultaLoteRPS();
            wscli.Url = GetWebServiceUrl();
            wscli.ClientCertificates.Add(GalveTix.General.Emissor.Certificado);
            return wscli.mConsultaLoteRPS(xml, GetXmlHeader());
        }

        /// <summary>
        /// The company name is escaped, so a name containing '&amp;' or '&lt;' stays well-formed.
        /// </summary>
        protected override string GenerateXml()
        {
            string xml = string.Empty;

            xml += "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n";
            xml += "<ConsultarLoteRpsEnvio xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">\n";
            xml += "    <Prestador>\n";
            xml += "        <CpfCnpj>\n";
            xml += "            <Cnpj>" + cnpjPrestador + "</Cnpj>\n";
            xml += "        </CpfCnpj>\n";
            xml += "        <RazaoSocial>" + System.Security.SecurityElement.Escape(razaoSocialPrestador) + "</RazaoSocial>\n";
            xml += "        <InscricaoMunicipal>" + inscricaoMunicipalPrestador + "</InscricaoMunicipal>\n";
            xml += "    </Prestador>\n";
            xml += "    <Protocolo>" + protocolo + "</Protocolo>\n";
            xml += "</ConsultarLoteRpsEnvio>";

            return xml;
        }

        /// <summary>
        /// Returns the request unchanged, so the query goes out unsigned.
        /// </summary>
        protected override string SignXml(string xml)
        {
            return xml;
        }

        public override string GetXmlName()
        {
            // Holds "consulta-" alone while the protocol has not been loaded.
            return "consulta-" + protocolo;
        }

        protected override void ReadReturnedXml(string strXml)
        {
            XmlFile xmlfileconsulta = new XmlFile(strXml);
            // Each step wraps the node found by the step before it. A missing tag gives a null
            // node, and the later getTagText calls on that wrapper return null.
            XmlFile xmlfileDadosnota = new XmlFile(xmlfileconsulta.getTag("/#ConsultarLoteRpsResposta"));
            XmlFile xmlInfnota = new XmlFile(xmlfileDadosnota.getTag("#ListaNfse/#CompNfse/#Nfse/#InfNfse"));

            // Situacao is required: Int32.Parse throws when it is absent or not numeric.
            _situacaoLoteRps = Int32.Parse(xmlfileDadosnota.getTagText("#Situacao"));
            // When the response has no InfNfse block, these fields become null and lose their
            // empty-string defaults.
            _linkDanfse = xmlInfnota.getTagText("#LinkNota");
            _codigoVerificacao = xmlInfnota.getTagText("#CodigoVerificacao");

            string statusRps = xmlInfnota.getTagText("#DeclaracaoPrestacaoServico/#InfDeclaracaoPrestacaoServico/#Rps/#Status");
            // The numeric status is cast straight to StatusRps. A missing or empty status becomes
            // Indefinido.
            if (statusRps != null && statusRps != string.Empty)
                StatusRps = (StatusRps)Int32.Parse(statusRps);
            else
                StatusRps = GalveTix.WebServices.StatusRps.Indefinido;
        }

        protected override void UpdateData()
        {
            // Joins the provider with its processing record on note, issue date and company, and
            // keeps only the first row. With no row, the provider fields and the protocol keep
            // their earlier values.
            string sql = "SELECT TOP 1 PRE.*,PRO.Protocolo FROM " +
                            "(Prestador PRE INNER JOIN ProcessamentoNFSe PRO ON PRO.NotaFiscal=PRE.NotaFiscal AND PRO.Emissao=PRE.Emissao AND PRO.Empresa=PRE.Empresa) WHERE " +
                            "PRE.NotaFiscal=" + GalveTix.General.SqlFormat.Number(this.NotaFiscal) + " AND PRE.Emissao=" + GalveTix.General.SqlFormat.Date(this.Emissao) + " AND " +
                            "PRE.Empresa=" + GalveTix.General.SqlFormat.Number(GalveTix.General.Emissor.Empresa.Codigo);
            using (SqlData sqlData = SqlManager.query(sql))
            {
                if (sqlData.Reader.Read())
                {
                    this.cnpjPrestador = sqlData.Reader["Cnpj"].ToString();
                    this.razaoSocialPrestador = sqlData.Reader["RazaoSocial"].ToString();
                    this.inscricaoMunicipalPrestador = sqlData.Reader["InscricaoMunicipal"].ToString();
                    // A stored protocol wins. Without one, the protocol is built from the CNPJ
                    // formatted with a 14-digit zero pattern, followed by the note number
                    // formatted with a 9-digit one.
                    if (sqlData.Reader["Protocolo"].ToString().Length > 0)
                    {
                        this.protocolo = sqlData.Reader["Protocolo"].ToString();
                    }
                    else
                    {
                        this.protocolo = GalveTix.General.Format.value(this.cnpjPrestador, "00000000000000") + GalveTix.General.Format.value(this.NotaFiscal, "000000000");
                    }
                }
            }
        }

        protected override string GetWebServiceName()
        {
            return "ConsultaLoteRPS";
        }

        /// <summary>
        /// Matches the root element built in GenerateXml.
        /// </summary>
        protected override string GetSchemaName()
        {
            return "ConsultarLoteRpsEnvio";
        }
    }
}
