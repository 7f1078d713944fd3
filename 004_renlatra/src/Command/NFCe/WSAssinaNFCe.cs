/*
 * Signs an NFCe file and attaches its QR code data. Execute loads the -xml file and signs its
 * infNFe element with the global certificate. AddQrCode then builds the QR code URL from the
 * signed XML and the three -qrcode values, and inserts an infNFeSupl element right after infNFe.
 * The signed XML is returned both as raw-xml and as the xml value, together with the QR code URL
 * and the certificate's expiry. AddQrCode stores the URL in the QRCodeURL field, which Execute
 * reads afterwards, so these steps must keep this order.
 */
using static renlatra.Certificate;
using renlatra.IO;
using renlatra.Xml;
using Sefaz.WebServices;
using System;
using System.Xml;

namespace renlatra.Command.NFCe
{
    internal class AssinaNFCe : WebServiceCommand
    {
        private string QRCodeURL;
        private CommandParam XmlParam;
        private CommandParam QrCodeParam;

        public AssinaNFCe() : base("AssinaNFCe")
        {
        }

        public override ResponseFormat DefaultResponseFormat()
        {
            return new XmlResponseFormat();
        }

        protected override void Prepare(CommandLineArgs args)
        {
            base.Prepare(args);
            XmlParam = new CommandParam(args, "xml", 1);
            // -qrcode takes three values in this order: base URL, numeric id token, token.
            QrCodeParam = new CommandParam(args, "qrcode", 3);
        }

        protected override CommandResponseOutput Execute(CommandLineArgs args)
        {
            if (!XmlParam.Exists || XmlParam.Values.Length == 0) { throw new System.Exception("missing -xml param."); }
            // Fewer than three -qrcode values are rejected here, before AddQrCode indexes
            // Values[1] and Values[2].
            if (!QrCodeParam.Exists || QrCodeParam.Values.Length < 3) { throw new System.Exception("missing -qrcode param (base url, id token, token)."); }

            // Certificado
            if (GlobalCertificate.Empty)
            {
                GlobalCertificate.FindManually();
            }

            // Monta com NFe
            var xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(XmlParam.Values[0]);
            var xml = xmlDoc.OuterXml;

            // Assina
            var assinado = GlobalCertificate.Sign(xml, "infNFe");
            // The QR code is built after signing and is added as a sibling of infNFe, so the
            // content of the signed element is not changed.
            var assinado_com_qr = AddQrCode(assinado);

            // Guarda saida
            var output = new CommandResponseOutput(this);
            output.FormatValues["raw-xml"] = assinado_com_qr;
            output.Values["xml"] = assinado_com_qr;
            output.Values["QRCodeURL"] = QRCodeURL;

            // Certificado expira?
            var certDate = DateTime.Parse(GlobalCertificate.X509.GetExpirationDateString());
            output.Values["CertExpireDate"] = certDate.ToString("dd/MM/yyyy HH:mm:ss");
            // Whole days left, rounded down. For example, 10.6 days gives 10, and a certificate
            // that expired 0.4 days ago gives -1.
            output.Values["CertExpireDays"] = Math.Floor((certDate - DateTime.Now).TotalDays).ToString();

            return output;
        }

        private string AddQrCode(string xml)
        {
            // Abre o xml
            var input = new XmlDocument();
            input.XmlResolver = null;
            input.LoadXml(xml);

            // Cria qr code
            var qrcode = new QRCodeNFeV2();
            qrcode.LoadFromXml(xml);
            qrcode.BaseUrl = QrCodeParam.Values[0];
            // int.Parse throws FormatException when the id token is not an integer.
            qrcode.IdToken = int.Parse(QrCodeParam.Values[1]);
            qrcode.Token = QrCodeParam.Values[2];
            QRCodeURL = qrcode.GetUrl();

            // Localiza tag infNFe para incluir qr code depois
            var infNFeList = input.GetElementsByTagName("infNFe");
            // Without an infNFe element the XML is returned unchanged, but QRCodeURL has already
            // been set.
            if (infNFeList.Count > 0)
            {
                var infNFe = infNFeList[0];
                var infNFeSupl = input.CreateElement("infNFeSupl", infNFe.NamespaceURI);
                var qrcodeElement = input.CreateElement("qrCode", infNFe.NamespaceURI);
                // Assigning a CDATA section through InnerXml keeps characters such as & in the URL
                // from being turned into entities.
                qrcodeElement.InnerXml = "<![CDATA[" + QRCodeURL + "]]>";
                infNFeSupl.AppendChild(qrcodeElement);

                var urlChave = input.CreateElement("urlChave", infNFe.NamespaceURI);
                urlChave.InnerXml = qrcode.BaseUrl;
                infNFeSupl.AppendChild(urlChave);

                // InsertAfter places infNFeSupl as the next sibling of infNFe under the same
                // parent element.
                infNFe.ParentNode.InsertAfter(infNFeSupl, infNFe);
            }

            return input.DocumentElement.OuterXml;
        }
    }

    internal class AssinaNFCeFactory : BaseCommandFactory
    {
        public override BaseCommand Create()
        {
            return new AssinaNFCe();
        }

        public override string[] GetCommandKeys()
        {
            return new string[] { "assinanfce", "assinarnfce" };
        }
    }
}
