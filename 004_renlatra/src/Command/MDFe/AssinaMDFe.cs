using static renlatra.Certificate;
using renlatra.IO;
using System;
using System.Xml;

namespace renlatra.Command.MDFe
{
    /// <summary>
    /// Corresponde ao comando para assinar XML de Manifesto
    /// </summary>
    class AssinaMDFe : WebServiceCommand
    {
        /// <summary>
        /// Parâmetro Xml.
        /// </summary>
        private CommandParam XmlParam;

        /// <summary>
        /// Inicializa uma nova instância da classe <see cref=" AssinaMDFe"/> .
        /// </summary>
        public AssinaMDFe() : base("AssinaMDFe") { }


        /// <summary>
        /// Retorna o formato de resposta padrão. Para este comando, por padrão será XML
        /// </summary>
        /// <returns></returns>
        override public ResponseFormat DefaultResponseFormat()
        {
            return new XmlResponseFormat();
        }

        /// <summary>
        /// Peenche todos os atributos disponíveis para este comando com os valores presentes nos argumentos da linha de comando.
        /// </summary>        
        /// <param name="args"></param>
        override protected void Prepare(CommandLineArgs args)
        {
            base.Prepare(args);

            XmlParam = new CommandParam(args, "xml", 1, 1, true);
        }

        /// <summary>
        /// Assina o XML de Manifesto 
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        override protected CommandResponseOutput Execute(CommandLineArgs args)
        {
            // Signing needs a certificate. When none has been loaded yet, FindManually is tried
            // before the document is read.
            if(GlobalCertificate.Empty)
                GlobalCertificate.FindManually();

            var xdoc = new XmlDocument();
            xdoc.Load(XmlParam.Values[0]);
            var xml = xdoc.OuterXml;

            // infMDFe is the element name passed to Sign as the part of the manifest to be signed.
            var signResult = GlobalCertificate.Sign(xml, "infMDFe");

            var signedDoc = new XmlDocument();
            // The result is parsed again to get two forms. raw-xml keeps the whole document
            // including any declaration, while Values["xml"] holds only the root element.
            signedDoc.LoadXml(signResult);

            var output = new CommandResponseOutput(this)
            {
                FormatValues = { ["raw-xml"] = signedDoc.OuterXml },
                Values = { ["xml"] = signedDoc.DocumentElement.OuterXml }
            };

            // The expiry comes back as a string from the certificate and is parsed with the
            // current culture.
            var ExpireDate = DateTime.Parse(GlobalCertificate.X509.GetExpirationDateString());

            output.Values["CertExpireDate"] = ExpireDate.ToString("dd/MM/yyyy HH:mm:ss");

            // Whole days left, rounded down. For example, 10.7 days gives 10, and an expiry 0.3
            // days ago gives -1.
            output.Values["CertExpireDays"] = Math.Floor((ExpireDate - DateTime.Now).TotalDays).ToString();

            return output;
        }
    }
}
