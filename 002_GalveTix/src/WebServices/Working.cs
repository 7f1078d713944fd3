/*
 * Handles three exchanges with the municipal service-invoice (NFS-e) web services, plus the
 * database, signing, schema-checking and certificate helpers they rely on. Each request class
 * overrides hooks of its base class: UpdateData reads the values it needs from the database,
 * GenerateXml builds the request text, CallWebService posts it through a generated proxy, and
 * ReadReturnedXml copies fields out of the reply. The model classes and the request classes build
 * SQL by concatenating SqlFormat literals and run it through SqlManager. SqlManager opens a new
 * OleDb connection for each call, and SqlData ties that connection's lifetime to its reader. Most
 * queries filter on Emissor.Empresa.Codigo, so Emissor.CarregaEmpresa must run before any of them;
 * Emissor.Empresa stays null until then. AssinaturaDigital signs XML elements by their Id
 * attribute with a certificate from the current user's store, and SchemaValidator checks a file
 * against an XSD.
 */
namespace GalveTix.WebServices
{
    using System;
    using System.Collections.Generic;
    using GalveTix.Models;
    using GalveTix.General;
    using GalveTix.Exceptions;

    /// <summary>
    /// Builds a cancellation request for one invoice and reads back the confirmation time. The
    /// three provider fields are set only by UpdateData, so GenerateXml and GetXmlName depend on
    /// UpdateData having run first; if no Prestador row matches, the fields stay null and are
    /// written into the XML as empty text.
    /// </summary>
    internal class CancelamentoNFSe : WebServiceModelNotaFiscal
    {
        #region Propriedades

        private string prestador;
        private string prestadorIE;
        private string prestadorCodigoMunicipio;

        /// <summary>
        /// The enum member's numeric value becomes the CodigoCancelamento element, so the enum
        /// values must match the codes the service accepts.
        /// </summary>
        public TipoCancelamento TipoCancelamento { get; set; }
        public string MotivoCancelamento { get; set; }
        /// <summary>
        /// Set by UpdateData to the provider Cnpj followed by the invoice number passed through
        /// Format.value with a nine-zero mask. It also becomes the Id attribute of the element that
        /// is signed.
        /// </summary>
        public string IdCancelamento { get; private set; }
        /// <summary>
        /// Holds the DataHora text read from the confirmation block of the reply; it stays null
        /// until ReadReturnedXml runs.
        /// </summary>
        public string DataHoraCancelamento { get; private set; }

        #endregion

        #region Construtor

        public CancelamentoNFSe()
        {
        }

        #endregion

        /// <summary>
        /// Creates a new proxy on every call and takes its URL and header from the base class.
        /// Unlike EnvioLoteRPSSincrono, this proxy gets no client certificate.
        /// </summary>
        protected override string CallWebService(string xml)
        {
            // instancia os dados para envio do XML
            GalveTix.wsCancelamentoNFSe.CancelamentoNFSe ws = new GalveTix.wsCancelamentoNFSe.CancelamentoNFSe();
            ws.Url = GetWebServiceUrl();

            // chama o webservice e retorna o xml de resposta
            return ws.mCancelamentoNFSe(xml, GetXmlHeader());
        }

        /// <summary>
        /// Builds the ABRASF CancelarNfseEnvio document by concatenating strings. GetSignedTagName
        /// names InfPedidoCancelamento as the signed element, and AssinaturaDigital builds its
        /// reference URI from that element's Id attribute. Of the inserted values, only the
        /// free-text reason is escaped.
        /// </summary>
        protected override string GenerateXml()
        {
            string strXml = string.Empty;

            strXml += "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n";
            strXml += "<CancelarNfseEnvio xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\" http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\">\n";
            strXml += "    <Pedido>\n";
            strXml += "        <InfPedidoCancelamento Id=\"" + this.IdCancelamento + "\">\n";
            strXml += "            <IdentificacaoNfse>\n";
            strXml += "                <Numero>" + this.NotaFiscal.ToString() + "</Numero>\n";
            strXml += "                <CpfCnpj>\n";
            strXml += "                    <Cnpj>" + this.prestador + "</Cnpj>\n";
            strXml += "                </CpfCnpj>\n";
            strXml += "                <InscricaoMunicipal>" + this.prestadorIE + "</InscricaoMunicipal>\n";
            strXml += "                <CodigoMunicipio>" + this.prestadorCodigoMunicipio + "</CodigoMunicipio>\n";
            strXml += "            </IdentificacaoNfse>\n";
            // Casting to int writes the enum's number. For example, a member whose value is 1
            // produces "<CodigoCancelamento>1</CodigoCancelamento>".
            strXml += "            <CodigoCancelamento>" + ((int)this.TipoCancelamento).ToString() + "</CodigoCancelamento>\n";
            // SecurityElement.Escape turns <, >, &, ' and " into entities, so a reason such as "A
            // & B" cannot break the element.
            strXml += "            <MotivoCancelamento>" + System.Security.SecurityElement.Escape(this.MotivoCancelamento) + "</MotivoCancelamento>\n";
            strXml += "        </InfPedidoCancelamento>\n";
            strXml += "    </Pedido>\n";
            strXml += " </CancelarNfseEnvio>";

            return strXml;
        }

        /// <summary>
        /// Before UpdateData has set IdCancelamento, this yields just "canc-", because
        /// concatenating null adds nothing.
        /// </summary>
        public override string GetXmlName()
        {
            return "canc-" + this.IdCancelamento;
        }

        /// <summary>
        /// XmlFile reads the Confirmacao block under
        /// CancelarNfseResposta/RetornoCancelamento/NfseCancelamento and takes its DataHora through
        /// getTagDate. The confirmation time is the only value kept from the reply.
        /// </summary>
        protected override void ReadReturnedXml(string strXml)
        {
            XmlFile xml = new XmlFile(strXml);

            XmlFile confirmacao = new XmlFile(xml.getTag("/#CancelarNfseResposta/#RetornoCancelamento/#NfseCancelamento/#Confirmacao"));
            this.DataHoraCancelamento = confirmacao.getTagDate("#DataHora");
        }

        /// <summary>
        /// Looks up the provider's Cnpj, municipal registration and municipality code from the
        /// first Prestador row for this invoice, emission date and current company. It reads
        /// Emissor.Empresa, so a company must already be loaded.
        /// </summary>
        protected override void UpdateData()
        {
            string strQuery = "SELECT TOP 1 PRE.* FROM Prestador PRE " +
                              "WHERE PRE.NotaFiscal=" + SqlFormat.Number(this.NotaFiscal) +
                              " AND PRE.Emissao=" + SqlFormat.Date(this.Emissao) +
                              " AND PRE.Empresa=" + SqlFormat.Number(Emissor.Empresa.Codigo);

            // Disposing SqlData closes both the reader and the connection that SqlManager.query
            // opened for it.
            using (SqlData dataTable = SqlManager.query(strQuery))
            {
                // Only the first row is read. When no row exists, the three fields keep whatever
                // they held before, which is null on a new instance.
                if (dataTable.Reader.Read())
                {
                    this.prestador = dataTable.Reader["Cnpj"].ToString();
                    this.prestadorIE = dataTable.Reader["InscricaoMunicipal"].ToString();
                    this.prestadorCodigoMunicipio = dataTable.Reader["CodigoMunicipio"].ToString();
                }
            }

            // This runs after the using block, so the Id is built even when no row was found. In
            // that case it has no Cnpj prefix.
            this.IdCancelamento = this.prestador + Format.value(this.NotaFiscal, "000000000");
        }

        protected override string GetSignedTagName()
        {
            return "InfPedidoCancelamento";
        }

        protected override string GetWebServiceName()
        {
            return "CancelamentoNFSe";
        }

        protected override string GetSchemaName()
        {
            return "CancelarNfseEnvio";
        }
    }
}

namespace GalveTix.Models
{
    using System;
    using System.Collections.Generic;
    using GalveTix.General;
    using GalveTix.Exceptions;

    /// <summary>
    /// Represents one ProcessamentoNFSe row, keyed by invoice number and the current company. The
    /// constructor loads the row, and Update writes the editable columns back with the same key.
    /// </summary>
    public class NotaFiscalServico : TableModel
    {
        #region Construtores

        /// <summary>
        /// SqlFormat.Number turns empty or non-numeric text into NULL. "NotaFiscal=NULL" matches no
        /// row in SQL, so every property keeps its default: numbers are 0 and strings are null.
        /// </summary>
        public NotaFiscalServico(string notaFiscal)
        {
            string strWhere = "NotaFiscal=" + SqlFormat.Number(notaFiscal) + " AND Empresa=" + SqlFormat.Number(Emissor.Empresa.Codigo);
            this.Select(strWhere);
        }

        /// <summary>
        /// The long goes through its text form. For example, 1500 becomes "1500", which
        /// SqlFormat.Number returns unchanged.
        /// </summary>
        public NotaFiscalServico(long notaFiscal) : this(notaFiscal.ToString()) { }

        #endregion

        #region Carregando

        /// <summary>
        /// Reads only the first matching row. The numeric columns go through ParseHelper with 0 as
        /// the fallback argument, and the text columns are kept as the reader's ToString output.
        /// </summary>
        protected override void Select(string where)
        {
            string strQuery = "SELECT TOP 1 * FROM ProcessamentoNFSe WHERE " + where;
            using (SqlData dataTable = SqlManager.query(strQuery))
            {
                if (dataTable.Reader.Read())
                {
                    LoteRps = dataTable.Reader["LoteRPS"].ToString();
                    NotaFiscal = ParseHelper.ParseLong(dataTable.Reader["NotaFiscal"].ToString(), 0);
                    Emissao = dataTable.Reader["Emissao"].ToString();
                    Situacao = ParseHelper.ParseInt(dataTable.Reader["Situacao"].ToString(), 0);
                    DataEnvioEmail = dataTable.Reader["DataEnvioEmail"].ToString();
                    Protocolo = dataTable.Reader["Protocolo"].ToString();
                    DataAutorizacao = dataTable.Reader["DataAutorizacaoNFSe"].ToString();
                    CodigoVerificacao = dataTable.Reader["CodigoVerificacao"].ToString();
                    ResultadoSituacaoLoteRps = ParseHelper.ParseInt(dataTable.Reader["ResultadoSituacaoLoteRps"].ToString(), 0);
                }
            }
        }

        #endregion

        #region Atualização

        /// <summary>
        /// Rewrites every column except LoteRps and the key. The two date-time fields go through
        /// SqlFormat.DateTime and Emissao through SqlFormat.Date, so empty strings are stored as
        /// NULL. If loading found no row, NotaFiscal is 0 and the WHERE clause targets
        /// NotaFiscal=0.
        /// </summary>
        public override void Update()
        {
            string strSQL = "UPDATE ProcessamentoNFSe SET Emissao=" + SqlFormat.Date(Emissao)
                                       + ",Situacao=" + SqlFormat.Number(Situacao)
                                       + ",DataEnvioEmail=" + SqlFormat.DateTime(DataEnvioEmail)
                                       + ",Protocolo=" + SqlFormat.Text(Protocolo)
                                       + ",DataAutorizacaoNFSe=" + SqlFormat.DateTime(DataAutorizacao)
                                       + ",CodigoVerificacao=" + SqlFormat.Text(CodigoVerificacao)
                                       + ",ResultadoSituacaoLoteRps=" + SqlFormat.Number(ResultadoSituacaoLoteRps)
                                       + " WHERE NotaFiscal=" + SqlFormat.Number(NotaFiscal) + " AND Empresa=" + SqlFormat.Number(Emissor.Empresa.Codigo);

            SqlManager.execute(strSQL);
        }

        #endregion

        #region Propriedades

        public string LoteRps { get; set; }
        /// <summary>
        /// Only Select sets this property, so the key used by Update always comes from the loaded
        /// row or stays 0.
        /// </summary>
        public long NotaFiscal { get; private set; }  
        public string Emissao { get; set; }
        public int Situacao { get; set; }
        public string DataEnvioEmail { get; set; }
        public string Protocolo { get; set; }
        public string DataAutorizacao { get; set; }
        public string CodigoVerificacao { get; set; }
        public int ResultadoSituacaoLoteRps { get; set; }

        #endregion
    }

}

namespace GalveTix.General
{
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography.X509Certificates;
    using System.Xml;
    using System.Xml.Xsl;
    using System.Xml.Schema;
    using System.IO;
    using System.Security.Cryptography.Xml;
    using System.Security.Cryptography;
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.OleDb;
    using System.Globalization;
    using System.Windows.Forms;
    using System.Net.Mail;
    using GalveTix.Models;
    using GalveTix.Exceptions;

    /// <summary>
    /// Every call opens its own OleDb connection from Config.stringConexao. Nothing is pooled or
    /// shared here beyond what the provider does.
    /// </summary>
    public class SqlManager
    {
        public SqlManager()
        {
            
        }

        /// <summary>
        /// Returns an already opened connection. The caller owns it and must dispose it.
        /// </summary>
        public static OleDbConnection getConnection()
        {
            OleDbConnection connection = new OleDbConnection(Config.stringConexao);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// When the command succeeds, the connection passes to SqlData, which disposes it with the
        /// reader. When the command fails, the connection is disposed here, and the bare throw
        /// rethrows the exception with its original stack trace.
        /// </summary>
        public static SqlData query(string sql)
        {
            OleDbConnection _connection = getConnection();

            try
            {
                return new SqlData(_connection, sql);
            }
            catch
            {
                _connection.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Runs a statement that returns no rows and returns the number of affected rows. The using
        /// block disposes the connection even if ExecuteNonQuery throws.
        /// </summary>
        public static int execute(string sql)
        {
            using (OleDbConnection _connection = getConnection())
            {
                OleDbCommand _command = new OleDbCommand(sql, _connection);
                int linesAffetcted = _command.ExecuteNonQuery();
                _connection.Close();

                return linesAffetcted;
            }
        }
    }

    /// <summary>
    /// Pairs a data reader with the connection it runs on, so one using block releases both. The
    /// reader is forward-only, so callers must read what they need before disposing.
    /// </summary>
    public class SqlData : IDisposable
    {

        private OleDbConnection _connection;
        private OleDbDataReader _reader;

        public OleDbDataReader Reader
        {
            get
            {
                return _reader;
            }
        }

        public SqlData(OleDbConnection connection, string sqlQuery)
        {
            _connection = connection;
            OleDbCommand cmd = new OleDbCommand(sqlQuery, connection);
            // The query runs here in the constructor, so a database error throws out of the
            // constructor; SqlManager.query catches that to release the connection.
            _reader = cmd.ExecuteReader();
        }

        /// <summary>
        /// Disposes the reader before its connection, which is the order OleDb needs for an open
        /// reader.
        /// </summary>
        public void Dispose()
        {
            _reader.Dispose();
            _connection.Dispose();
        }
    }

    /// <summary>
    /// Turns values into SQL literal text for the statements the code builds by concatenation.
    /// </summary>
    public static class SqlFormat
    {
        /// <summary>
        /// Checks the text as an invariant-culture number but returns the original text, not the
        /// parsed value. For example, "12.5" returns "12.5", while "abc" and "" both return NULL.
        /// </summary>
        public static string Number(string value)
        {
            if (value == null || value == string.Empty)
                return "NULL";

            decimal parsed;
            if (!decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out parsed))
                return "NULL";

            return value;
        }

        /// <summary>
        /// A long is always a valid number, so this overload has no NULL case.
        /// </summary>
        public static string Number(long value)
        {
            return value.ToString();
        }

        /// <summary>
        /// Wraps the formatted date in # delimiters, the date literal form of the SQL dialect sent
        /// through OleDb here.
        /// </summary>
        public static string Date(string value)
        {
            // Null or empty text becomes NULL, like Number.
            if (value == null || value == string.Empty)
                return "NULL";

            return "#" + Format.value(value, "mm/dd/yyyy") + "#";
        }

        /// <summary>
        /// Works like Date but passes a mask that includes the time of day.
        /// </summary>
        public static string DateTime(string value)
        {
            if (value == null || value == string.Empty)
                return "NULL";

            return "#" + Format.value(value, "mm/dd/yyyy HH:mm:ss") + "#";
        }

        /// <summary>
        /// Null becomes '' rather than NULL, and each single quote is doubled. For example,
        /// "D'Avila" becomes 'D''Avila'.
        /// </summary>
        public static string Text(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }
    }

    #region Assinatura Digital

    /// <summary>
    /// Adds an enveloped XML digital signature after each element with the given tag name. The
    /// status code comes back from Assinar, its text from mensagemResultado, and the signed
    /// document from XMLDocAssinado.
    /// </summary>
    public class AssinaturaDigital
    {
        private string msgResultado;
        private XmlDocument XMLDoc;

        /// <summary>
        /// Returns 0 on success, 1 if the certificate store fails, 2 if no certificate matches, 3
        /// if loading the XML fails, 4 if the tag is absent, and 7 if signing fails. Only the
        /// innermost try that catches an exception decides the code.
        /// </summary>
        public int Assinar(string XMLString, string RefUri, X509Certificate2 X509Cert)
        {
            int retval = 0;
            msgResultado = "Assinatura realizada com sucesso";

            try
            {
                // The certificate passed in is used only for its Subject. The certificate that
                // actually signs is looked up again in the current user's personal store, so a
                // certificate that is not in that store gives code 2. A null argument searches
                // with an empty subject.
                string _oSubject = "";
                if (X509Cert != null)
                {
                    _oSubject = X509Cert.Subject;
                }

                //  Carrega o certificado
                X509Certificate2 _X509_Cert = new X509Certificate2();
                X509Store st = new X509Store("MY", StoreLocation.CurrentUser);
                st.Open(OpenFlags.OpenExistingOnly);
                X509Certificate2Collection colecao = st.Certificates;
                // With validOnly false, an expired or untrusted certificate can still match. The
                // first match is the one used.
                X509Certificate2Collection scollection = colecao.Find(X509FindType.FindBySubjectDistinguishedName, _oSubject, false);

                //  Verifica se encontrou corretamente o certificado
                if (scollection.Count == 0)
                {
                    retval = 2;
                    msgResultado = "Problemas no certificado digital";
                }
                else
                {
                    _X509_Cert = scollection[0];
                    string _Key_Algorith = _X509_Cert.GetKeyAlgorithm();

                    XmlDocument _XmlDocEnvio = new XmlDocument();
                    // With PreserveWhitespace false, the line breaks and indentation written by
                    // GenerateXml are dropped on load. The signed and returned XML therefore has
                    // none.
                    _XmlDocEnvio.PreserveWhitespace = false;

                    //  Verifica se o arquivo XML é válido
                    try
                    {
                        _XmlDocEnvio.LoadXml(XMLString);

                        //  Verifica se a tag de assinatura passada existe realmente no XML
                        XmlNodeList _MsgAssinar = _XmlDocEnvio.GetElementsByTagName(RefUri);
                        // GetElementsByTagName matches the qualified name exactly, so the value
                        // must match the tag as written in the document, including any prefix.
                        int _qtdeReferencias = _MsgAssinar.Count;
                        if (_qtdeReferencias == 0)
                        {
                            retval = 4;
                            msgResultado = "A tag de assinatura " + RefUri.Trim() + " inexiste";
                        }
                        else
                        {
                            //  Assinatura do documento
                            try
                            {
                                // Each matching element gets its own SignedXml over the same
                                // document. Signatures added earlier in the loop are already in
                                // the document when later ones are computed.
                                foreach (XmlNode _node in _MsgAssinar)
                                {
                                    SignedXmlWithId signedXml = new SignedXmlWithId(_XmlDocEnvio);
                                    signedXml.SigningKey = _X509_Cert.PrivateKey;
                                    // The fiscal layouts require RSA-SHA1 and SHA-1, which newer
                                    // frameworks no longer use by default.
                                    signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
                                    Reference reference = new Reference();
                                    reference.DigestMethod = SignedXml.XmlDsigSHA1Url;
                                    XmlAttributeCollection _atributos = _node.Attributes;

                                    // Only an attribute named exactly "Id" is used; "ID" or "id"
                                    // does not match. For Id="X1", the reference URI is "#X1".
                                    foreach (XmlAttribute _atributo in _atributos)
                                    {
                                        if (_atributo.Name == "Id")
                                        {
                                            reference.Uri = "#" + _atributo.InnerText;
                                            break;
                                        }
                                    }

                                    // The enveloped transform removes the signature itself from
                                    // the digest, and the C14N transform canonicalizes the content
                                    // before hashing. Both are added in that order.
                                    XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();
                                    reference.AddTransform(env);
                                    XmlDsigC14NTransform c14 = new XmlDsigC14NTransform();
                                    reference.AddTransform(c14);
                                    signedXml.AddReference(reference);
                                    KeyInfo keyInfo = new KeyInfo();
                                    // Puts the certificate in KeyInfo so the receiver can check
                                    // the signature without looking up the key separately.
                                    keyInfo.AddClause(new KeyInfoX509Data(_X509_Cert));
                                    signedXml.KeyInfo = keyInfo;
                                    signedXml.ComputeSignature();
                                    //  append the element to the XML document.
                                    XmlElement xmlDigitalSignature = signedXml.GetXml();
                                    // The signature is appended to the signed element's parent, so
                                    // it becomes a sibling that follows the element rather than a
                                    // child of it.
                                    _node.ParentNode.AppendChild(_XmlDocEnvio.ImportNode(xmlDigitalSignature, true));
                                }

                                // XMLDoc is set only when every element was signed. After a
                                // failure it keeps the result of an earlier call, or stays null,
                                // so callers must check for a return of 0 first.
                                XMLDoc = new XmlDocument();
                                XMLDoc = _XmlDocEnvio;
                            }
                            catch (Exception caught)
                            {
                                retval = 7;
                                msgResultado = "Erro: Ao assinar o documento - " + caught.Message;
                            }
                        }
                    }
                    catch (Exception caught)
                    {
                        retval = 3;
                        msgResultado = "Erro: XML mal formado - " + caught.Message;
                    }
                }
            }
            catch (Exception caught)
            {
                retval = 1;
                msgResultado = "Erro: Problema ao acessar o certificado digital" + caught.Message;
            }

            return retval;
        }

        public XmlDocument XMLDocAssinado
        {
            get
            {
                return XMLDoc;
            }
        }

        /// <summary>
        /// Throws NullReferenceException if no call to Assinar has ever succeeded, because XMLDoc
        /// is still null.
        /// </summary>
        public string XMLStringAssinado
        {
            get
            {
                return XMLDoc.OuterXml;
            }
        }

        public string mensagemResultado
        {
            get
            {
                return msgResultado;
            }
        }

    }

    #endregion

    #region Validação de Schema

    /// <summary>
    /// Validates an XML file against an XSD and collects every warning and error with its line and
    /// position.
    /// </summary>
    public class SchemaValidator
    {
        private List<ValidationExceptionItem> _errors = new List<ValidationExceptionItem>();
        private bool _validXml;

        /// <summary>
        /// Reads the whole file through a validating reader, and each schema event goes to
        /// validationCallBack. Because warnings are reported too, a warning alone makes the result
        /// false. Well-formedness errors are not validation events: XmlReader throws XmlException
        /// out of this method instead.
        /// </summary>
        public bool validateXml(string pathXml, string pathSchema)
        {
            _validXml = true;
            // Clearing at the start lets one instance be reused, but only for one validation at a
            // time.
            _errors.Clear();

            XmlReaderSettings settings = new XmlReaderSettings();

            settings.ValidationType = ValidationType.Schema;

            settings.ValidationFlags |= System.Xml.Schema.XmlSchemaValidationFlags.ProcessInlineSchema;
            // ProcessSchemaLocation lets schemaLocation hints inside the document add schemas
            // beyond pathSchema.
            settings.ValidationFlags |= System.Xml.Schema.XmlSchemaValidationFlags.ProcessSchemaLocation;
            settings.ValidationFlags |= System.Xml.Schema.XmlSchemaValidationFlags.ReportValidationWarnings;
            
            settings.Schemas.Add(null, pathSchema);
            settings.ValidationEventHandler += new ValidationEventHandler(validationCallBack);

            XmlReader reader = XmlReader.Create(pathXml, settings);
            while (reader.Read()) { }
            reader.Close();

            return _validXml;
        }

        /// <summary>
        /// Called for each schema event, both error and warning. Any single call marks the whole
        /// file invalid.
        /// </summary>
        void validationCallBack(object sender, System.Xml.Schema.ValidationEventArgs e)
        {
            _validXml = false;

            _errors.Add(new ValidationExceptionItem(e.Exception.Message, e.Exception.LineNumber, e.Exception.LinePosition));
        }

        /// <summary>
        /// Returns the live list, which the next validateXml call clears.
        /// </summary>
        public List<ValidationExceptionItem> errors
        {
            get { return _errors; }
        }
    }

    #endregion

    #region Emissor

    /// <summary>
    /// Process-wide state for the active company: its database record, the configured mail sender
    /// and the signing certificate. Empresa stays null until CarregaEmpresa runs.
    /// </summary>
    static public class Emissor
    {
        #region Atributos Estáticos

        static public Empresa Empresa { get; private set; }
        static public MailManager Mail { get; private set; }
        static public X509Certificate2 Certificado { get; private set; }

        #endregion

        #region Construtor Estático

        /// <summary>
        /// Creating the MailManager up front lets AtualizaDadosEmail set its fields without a null
        /// check.
        /// </summary>
        static Emissor()
        {
            Emissor.Certificado = null;
            Emissor.Mail = new MailManager();
        }

        #endregion

        #region Métodos Estáticos

        /// <summary>
        /// The order matters: the company must be loaded before the mail settings and the
        /// certificate serial number are read from it. If no valid signing certificate matches the
        /// stored serial, the user is asked to pick one, and cancelling that dialog leaves
        /// Certificado null.
        /// </summary>
        static public void CarregaEmpresa(long empresa)
        {
            Emissor.Empresa = new Empresa(empresa);
            AtualizaDadosEmail();

            Emissor.Certificado = Certificate.SearchBySerialNumber(Emissor.Empresa.CertificadoNumeroSerie);

            if (Certificado == null)
            {
                Emissor.Certificado = Certificate.SearchManually();
            }
        }

        static public void BuscaCertificadoManual()
        {
            Emissor.Certificado = Certificate.SearchManually();
        }

        /// <summary>
        /// Sender, credentials, host and port change only when the company supplies them, so empty
        /// fields keep the previous company's or the default values. SSL and the timeout are always
        /// overwritten; SmtpClient.Timeout is in milliseconds, so 300000 is five minutes.
        /// </summary>
        static private void AtualizaDadosEmail()
        {
            if (Empresa.EmailRemetente != string.Empty)
            {
                Emissor.Mail.Sender = new MailAddress(Emissor.Empresa.EmailRemetente, Emissor.Empresa.Fantasia);
                Emissor.Mail.Smtp.Credentials = new System.Net.NetworkCredential(Emissor.Empresa.EmailRemetente, Emissor.Empresa.EmailSenha);
            }
            if (Empresa.HostSmtp != string.Empty)
            {
                Emissor.Mail.Smtp.Host = Emissor.Empresa.HostSmtp;
            }
            if (Empresa.EmailPorta > 0)
            {
                Emissor.Mail.Smtp.Port = Emissor.Empresa.EmailPorta;
            }

            Emissor.Mail.Smtp.EnableSsl = Emissor.Empresa.EmailAutenticacaoSSL;
            Emissor.Mail.Smtp.Timeout = 300000;
        }

        #endregion
    }

    #endregion

    #region Certificado Digital

    /// <summary>
    /// Finds signing certificates in the current user's personal store. Any exception becomes a
    /// null result.
    /// </summary>
    internal class Certificate
    {
        /// <summary>
        /// Keeps certificates whose key usage includes digital signature, without chain validation,
        /// then matches the subject distinguished name. An empty name returns null.
        /// </summary>
        public static X509Certificate2 SearchByName(string name)
        {       
            X509Certificate2 selectedCert = new X509Certificate2();

            try
            {
                X509Store x509certStore = new X509Store("MY", StoreLocation.CurrentUser);
                x509certStore.Open(OpenFlags.OpenExistingOnly);

                X509Certificate2Collection x509Certs = x509certStore.Certificates;
                x509Certs.Find(X509FindType.FindByTimeValid, DateTime.Now, false);

                X509Certificate2Collection signingCerts = x509Certs.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, false);
                
                if (name == "")
                    return null;

                X509Certificate2Collection matchingCerts = signingCerts.Find(X509FindType.FindBySubjectDistinguishedName, name, false);

                if (matchingCerts.Count == 0)
                {
                    return null;
                }
                selectedCert = matchingCerts[0];
                x509certStore.Close();

                return selectedCert;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Keeps certificates valid at the current time with validOnly true, so an untrusted chain
        /// is excluded, and then those with digital-signature key usage before matching the serial.
        /// An empty serial returns null, which sends CarregaEmpresa to the manual picker.
        /// </summary>
        public static X509Certificate2 SearchBySerialNumber(string serialnumber)
        {
            X509Certificate2 selectedCert = new X509Certificate2();

            try
            {
                X509Store x509certStore = new X509Store("MY", StoreLocation.CurrentUser);
                x509certStore.Open(OpenFlags.OpenExistingOnly);

                X509Certificate2Collection x509Certs = x509certStore.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, true);
                X509Certificate2Collection signingCerts = x509Certs.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, true);

                if (serialnumber == "")
                    return null;

                X509Certificate2Collection matchingCerts = signingCerts.Find(X509FindType.FindBySerialNumber, serialnumber, false);

                if (matchingCerts.Count == 0)
                {
                    return null;
                }
                selectedCert = matchingCerts[0];
                x509certStore.Close();

                return selectedCert;
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// Shows the standard Windows certificate picker over the same filtered set, limited to a
        /// single selection. Cancelling returns an empty collection, so the method returns null.
        /// </summary>
        public static X509Certificate2 SearchManually()
        {
            X509Certificate2 selectedCert = new X509Certificate2();

            try
            {
                X509Store x509certStore = new X509Store("MY", StoreLocation.CurrentUser);
                x509certStore.Open(OpenFlags.OpenExistingOnly);

                X509Certificate2Collection x509Certs = x509certStore.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, true);

                X509Certificate2Collection signingCerts = x509Certs.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, true);

                X509Certificate2Collection selectedCerts = X509Certificate2UI.SelectFromCollection(signingCerts, "Certificados Digitais", "Selecione o Certificado Digital para uso no aplicativo", X509SelectionFlag.SingleSelection);

                if (selectedCerts.Count == 0)
                {
                    return null;
                }
                selectedCert = selectedCerts[0];
                x509certStore.Close();

                return selectedCert;
            }
            catch (Exception)
            {
                return null;
            }

        }
    }

    #endregion
}

namespace GalveTix.WebServices
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using GalveTix.wsEnvioLoteRPSSincrono;
    using GalveTix.General;
    using GalveTix.Exceptions;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Sends an RPS batch to the synchronous service and keeps the protocol and receipt time from
    /// the reply. UpdateData supplies the batch number that names the saved XML.
    /// </summary>
    public class EnvioLoteRPSSincrono : WebServiceModelNotaFiscal
    {
        #region Propriedades

        private string _loteRps;
        private string _protocolo;
        private string _dataRecebimento;

        public string Protocolo
        {
            get
            {
                return _protocolo;
            }
        }

        public string DataRecebimento
        {
            get
            {
                return _dataRecebimento;
            }
        }

        #endregion

        public EnvioLoteRPSSincrono()
        {
            // Sets the inherited Situacao to 1 on construction; the base class defines what that
            // value means.
            Situacao = 1;
        }

        protected override string CallWebService(string xml)
        {
            // instancia os dados para envio do XML
            GalveTix.wsEnvioLoteRPSSincrono.EnvioLoteRPSSincrono ws = new GalveTix.wsEnvioLoteRPSSincrono.EnvioLoteRPSSincrono();
            ws.Url = this.GetWebServiceUrl();
            // Attaches the certificate loaded by Emissor as the TLS client certificate for this
            // call.
            ws.ClientCertificates.Add(Emissor.Certificado);
            // chama o webservice e retorna o xml de resposta
            return ws.mEnvioLoteRPSSincrono(xml, GetXmlHeader());
        }

        /// <summary>
        /// Before UpdateData has run, _loteRps is null, so the name is just "nfse-".
        /// </summary>
        public override string GetXmlName()
        {
            return "nfse-" + this._loteRps;
        }

        /// <summary>
        /// Reads LoteRps from the first ProcessamentoNFSe row for this invoice, emission date and
        /// company. When no row exists, _loteRps keeps its previous value.
        /// </summary>
        protected override void UpdateData()
        {
            string strQuery = "SELECT LoteRps FROM ProcessamentoNFSe WHERE NotaFiscal=" + SqlFormat.Number(this.NotaFiscal) + " AND Emissao=" + SqlFormat.Date(this.Emissao) + " AND Empresa=" + SqlFormat.Number(Emissor.Empresa.Codigo);
            using (SqlData dataTable = SqlManager.query(strQuery))
            {
                if (dataTable.Reader.Read())
                {
                    this._loteRps = dataTable.Reader["LoteRps"].ToString();
                }
            }
        }

        /// <summary>
        /// Takes Protocolo and DataRecebimento from the EnviarLoteRpsSincronoResposta root, then
        /// opens the ListaMensagemRetorno block through XmlFile.
        /// </summary>
        protected override void ReadReturnedXml(string strXml)
        {
            XmlFile xml = new XmlFile();
            xml.loadFromString(strXml);

            XmlFile retornoEnvioLote = new XmlFile(xml.getTag("/#EnviarLoteRpsSincronoResposta"));
            this._protocolo = retornoEnvioLote.getTagText("#Protocolo");
            this._dataRecebimento = retornoEnvioLote.getTagDate("#DataRecebimento");

            XmlFile mensagemRetorno = new XmlFile(retornoEnvioLote.getTag("#ListaMensagemRetorno"));
            mensagemRetorno.endOfFile();
        }

        protected override string GetWebServiceName()
        {
            return "EnvioLoteRPSSincrono";
        }

        protected override string GetSchemaName()
        {
            return "EnviarLoteRpsSincronoEnvio";
        }

        protected override string GetSignedTagName()
        {
            return "InfDeclaracaoPrestacaoServico";
        }
    }
}


namespace GalveTix.WebServices
{
    using System;
    using System.Collections.Generic;
    using GalveTix.Models;
    using GalveTix.Exceptions;
    using GalveTix.General;
    using GalveTix.wsConsultaNFSePorFaixa;

    /// <summary>
    /// Base for queries over a range of invoice numbers. The page starts at 1; the request body
    /// generated here is empty, and the reply is not read.
    /// </summary>
    internal abstract class ConsultaNFSePorFaixa : WebServiceModel
    {

        #region Propriedades

        public long numeroInicial { get; set; }
        public long numeroFinal { get; set; }
        public long pagina { get; set; }

        #endregion

        #region Construtores

        public ConsultaNFSePorFaixa()
        {
            this.pagina = 1;
        }

        #endregion

        #region Métodos Públicos

        protected override string CallWebService(string xml)
        {
            // faz a "chamada" do webservice
            GalveTix.wsConsultaNFSePorFaixa.ConsultaNFSePorFaixa ws = new GalveTix.wsConsultaNFSePorFaixa.ConsultaNFSePorFaixa();
            ws.Url = this.GetWebServiceUrl();

            return ws.mConsultaNFSePorFaixa(xml, GetXmlHeader());
        }

        #endregion

        #region Métodos Protegidos

        protected override string GenerateXml()
        {
            return string.Empty;
        }

        /// <summary>
        /// Each bound is padded to six digits. For example, 15 and 230 give "000015000230"; a bound
        /// of more than six digits, such as 1234567, prints in full and lengthens the name.
        /// </summary>
        public override string GetXmlName()
        {
            return this.numeroInicial.ToString("000000") + this.numeroFinal.ToString("000000");
        }

        protected override void ReadReturnedXml(string xml) { }

        #endregion
    }
}

namespace GalveTix.Models
{
    using System;
    using System.Collections.Generic;
    using GalveTix.General;
    using GalveTix.Exceptions;

    /// <summary>
    /// Loads a company from the Empresa table and its paths and certificate serial from the
    /// Parametro table, using the same filter for both. Update does nothing, so property changes
    /// are never saved.
    /// </summary>
    public class Empresa : TableModel
    {
        #region Construtores

        /// <summary>
        /// Non-numeric text becomes Empresa=NULL, which finds no row. Then Codigo stays 0, strings
        /// stay null and flags stay false.
        /// </summary>
        public Empresa(string codigo)
        {
            string strWhere = "Empresa=" + SqlFormat.Number(codigo);
            this.Select(strWhere);
        }

        public Empresa(long codigo) : this(codigo.ToString()) { }

        #endregion

        #region Carregando

        protected override void Select(string where)
        {
            string strQuery = "SELECT TOP 1 * FROM Empresa WHERE " + where;

            using (SqlData dataTable = SqlManager.query(strQuery))
            {
                if (dataTable.Reader.Read())
                {
                    // long.Parse throws on an empty or non-numeric key, unlike the ParseHelper
                    // calls used for the other numbers.
                    this.Codigo = long.Parse(dataTable.Reader["Empresa"].ToString());
                    this.Fantasia = dataTable.Reader["Fantasia"].ToString();

                    this.HostSmtp = dataTable.Reader["HostSmtp"].ToString();
                    this.EmailRemetente = dataTable.Reader["EmailRemetente"].ToString();
                    this.EmailSenha = dataTable.Reader["EmailSenha"].ToString();
                    this.EmailPorta = ParseHelper.ParseInt(dataTable.Reader["EmailPorta"].ToString(), 0);
                    // Each flag is true only for "S" in either case. For example, "s" gives true,
                    // while "N", an empty value or NULL gives false.
                    this.EmailAutenticacaoSSL = dataTable.Reader["EmailAutenticacaoSSL"].ToString().ToUpper() == "S";
                    this.EnvioEmailAutomatico = dataTable.Reader["EnvioEmailAutomatico"].ToString().ToUpper() == "S";
                    this.EnviarEmailContador = dataTable.Reader["EnviarEmailContador"].ToString().ToUpper() == "S";
                    this.EmailContador = dataTable.Reader["EmailContador"].ToString();
                    this.EmailConfirmacaoLeitura = dataTable.Reader["ConfirmacaoLeitura"].ToString().ToUpper() == "S";
                }
            }

            // The second query reuses the same where text, so Parametro must also have an Empresa
            // column.
            strQuery = "SELECT TOP 1 * FROM Parametro WHERE " + where;

            using (SqlData dataTable = SqlManager.query(strQuery))
            {
                if (dataTable.Reader.Read())
                {
                    this.DiretorioXmlGerado = dataTable.Reader["DiretorioXmlGerado"].ToString();
                    this.DiretorioXmlAssinado = dataTable.Reader["DiretorioXmlAssinado"].ToString();
                    this.DiretorioXmlProcessado = dataTable.Reader["DiretorioXmlProcessado"].ToString();
                    this.DiretorioPdf = dataTable.Reader["DiretorioPdf"].ToString();
                    this.DiretorioXmlRetorno = dataTable.Reader["DiretorioXmlRetorno"].ToString();
                    this.DiretorioSchema = dataTable.Reader["DiretorioSchema"].ToString();
                    this.DiretorioModeloPdf = dataTable.Reader["DiretorioModeloPdf"].ToString();
                    this.DiretorioBoleto = dataTable.Reader["DiretorioBoleto"].ToString();
                    this.CaminhoLogotipoEmpresa = dataTable.Reader["CaminhoLogotipoEmpresa"].ToString();
                    this.CaminhoLogotipoPrefeitura = dataTable.Reader["CaminhoLogotipoPrefeitura"].ToString();
                    this.CertificadoNumeroSerie = dataTable.Reader["CertificadoNumeroSerie"].ToString();
                    this.BaixarDanfsePrefeitura = dataTable.Reader["BaixarDanfsePrefeitura"].ToString().ToUpper() == "S";
                }
            }
        }

        #endregion
        #region Atualização

        public override void Update()
        {
            // Empresa não pode ser alterada aqui
        }

        #endregion

        #region Propriedades

        public long Codigo { get; private set; }
        public string Fantasia { get; set; }
        public string HostSmtp { get; set; }
        public string EmailRemetente { get; set; }
        public string EmailSenha { get; set; }
        public int EmailPorta { get; set; }
        public bool EmailAutenticacaoSSL { get; set; }
        public bool EnvioEmailAutomatico { get; set; }
        public bool EnviarEmailContador { get; set; }
        public string EmailContador { get; set; }
        public bool EmailConfirmacaoLeitura { get; set; }
        public string DiretorioXmlGerado { get; set; }
        public string DiretorioXmlAssinado { get; set; }
        public string DiretorioXmlProcessado { get; set; }
        public string DiretorioPdf { get; set; }
        public string DiretorioXmlRetorno { get; set; }
        public string DiretorioSchema { get; set; }
        public string DiretorioModeloPdf { get; set; }
        public string DiretorioBoleto { get; set; }
        public string CaminhoLogotipoEmpresa { get; set; }
        public string CaminhoLogotipoPrefeitura { get; set; }
        public bool BaixarDanfsePrefeitura { get; set; }
        public string CertificadoNumeroSerie { get; set; }

        #endregion
    }

}

namespace GalveTix.General
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    /// <summary>
    /// Runs UI work on the thread that owns the control, whichever thread the caller is on.
    /// </summary>
    public static class ThreadExtensions
    {
        /// <summary>
        /// Off the UI thread, Invoke blocks until the action has finished on the UI thread. On the
        /// UI thread, the action runs inline.
        /// </summary>
        public static void InvokeIfRequired(this Control control, Action action)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(action);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Off the UI thread, the action is queued and the method returns at once. On the UI
        /// thread, it runs before returning, so callers cannot rely on it always running later.
        /// </summary>
        public static void BeginInvokeIfRequired(this Control control, Action action)
        {
            if (control.InvokeRequired)
            {
                control.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }
    }

}
