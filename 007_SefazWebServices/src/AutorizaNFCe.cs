/*
 * Submits one NFC-e for authorization. GenerateXml loads the note text from NomeArquivoXml.
 * SignXml builds the QR code from the XML as left by base signing and adds an infNFeSupl block
 * after infNFe. GerarLote wraps the note in an enviNFe batch. SendToWebService posts the batch to
 * the version-4 or older service and stores the parsed reply in Resposta. CarregaXmlSefaz must
 * configure QRCode, choosing the generator class and loading URL, token and token id, before
 * SignXml builds the QR code.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;

namespace Sefaz.WebServices
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("Sefaz.AutorizaNFCe")]
    [ComVisible(true)]
    public class AutorizaNFCe : SefazRequisicao
    {
        #region Propriedades
        private string _NomeArquivoXml;
        /// <summary>
        /// A null value is stored as an empty string, so EnviaNFCe's empty check also rejects null.
        /// </summary>
        public string NomeArquivoXml { get { return _NomeArquivoXml; } set { _NomeArquivoXml = value; if (_NomeArquivoXml == null) { _NomeArquivoXml = string.Empty; } } }

        /// <summary>
        /// GerarLote left-pads this to 12 digits, so the default "1" becomes "000000000001".
        /// PadLeft never shortens, so a value longer than 12 characters is sent whole.
        /// </summary>
        public string LoteId { get; set; }

        /// <summary>
        /// The constructor's QRCodeNFeV2 has no BaseUrl or Token. CarregaXmlSefaz replaces it with
        /// a version-specific instance and fills those values.
        /// </summary>
        public QRCodeNFe QRCode { get; private set; }
        /// <summary>
        /// Set only in SignXml, from the configured QRCode.
        /// </summary>
        public string QRCodeUrl { get; private set; }

        /// <summary>
        /// Null until SendToWebService completes. EnviaNFCe returns it after SendRequest.
        /// </summary>
        public AutorizaNFeResposta Resposta { get; private set; }
        #endregion

        public string NFeXml
        {
            get
            {
                try
                {
                    Sefaz.Xml.XmlFile xml = new Sefaz.Xml.XmlFile(Xml);
                    // Any failure, such as Xml that does not parse or has no NFe element, is
                    // caught and yields an empty string instead of an exception.
                    return xml.getTag("#NFe").OuterXml;
                }
                catch (Exception) { return string.Empty; }
            }
        }

        #region Construtores
        /// <summary>
        /// "NFCeAutorizacao" is handed to the base constructor. The defaults make a first call work
        /// with lot id 1 and an empty QR URL.
        /// </summary>
        public AutorizaNFCe() : base("NFCeAutorizacao")
        {
            NomeArquivoXml = string.Empty;

            LoteId = "1";
            QRCode = new QRCodeNFeV2();
            QRCodeUrl = string.Empty;
        }
        #endregion

        #region Métodos
        public override void GenerateXml()
        {
            // The file content is taken as is. An empty path makes File.ReadAllText throw, which
            // is why EnviaNFCe checks it first.
            Xml = File.ReadAllText(NomeArquivoXml);
        }

        public override void SignXml()
        {
            // The base step runs first, so QRCode.LoadFromXml and the DOM below work on the XML as
            // the base signing left it.
            base.SignXml();

            // Invariant culture makes "4.00" parse as 4 on any machine locale. A non-numeric
            // Versao throws here.
            var versao = float.Parse(Versao, CultureInfo.InvariantCulture);

            XmlDocument xDoc = new XmlDocument();
            // A null resolver keeps LoadXml from fetching external DTDs or entities.
            xDoc.XmlResolver = null;
            xDoc.LoadXml(Xml);

            /*
             * início da geração da tag infNFeSupl    (QRCODE e/ou URL)
             */
            QRCode.LoadFromXml(Xml);
            QRCodeUrl = QRCode.GetUrl();

            XmlNodeList listElementsInfNFe = xDoc.GetElementsByTagName("infNFe");
            // Without an infNFe element, no infNFeSupl is added, and Xml is only re-serialized.
            if (listElementsInfNFe.Count > 0)
            {
                var elementInfNFe = listElementsInfNFe[0];

                //Cria a tag infNFeSupl
                var elementInfNFeSupl = xDoc.CreateElement("infNFeSupl", elementInfNFe.NamespaceURI);

                //Cria a tag qrCode
                var elementQRCode = xDoc.CreateElement("qrCode", elementInfNFe.NamespaceURI);
                // Wrapping the URL in CDATA keeps characters such as '&' in the query string from
                // being escaped.
                elementQRCode.InnerXml = "<![CDATA["+ QRCodeUrl + "]]>";
                //appenda a tag na infNFeSupl
                elementInfNFeSupl.AppendChild(elementQRCode);

                // For example, Versao "4.00" gives 4 and adds urlChave, while "3.10" gives 3.1 and
                // emits only qrCode.
                if (versao >= 4f)
                {
                    //Cria a tag urlChave
                    var elementUrlChave = xDoc.CreateElement("urlChave", elementInfNFe.NamespaceURI);
                    elementUrlChave.InnerXml = QRCode.BaseUrl;
                    //appenda a tag na infNFeSupl
                    elementInfNFeSupl.AppendChild(elementUrlChave);
                }

                //Appenda a tag infNFeSupl depois da tag infNFe
                elementInfNFe.ParentNode.InsertAfter(elementInfNFeSupl, elementInfNFe);
            }

            // Only the root element is kept, so any XML declaration is dropped. GerarLote depends
            // on this, because it embeds Xml inside enviNFe.
            Xml = xDoc.DocumentElement.OuterXml;
        }

        protected override string GetSignTagName()
        {
            // Tells the base signing which element to sign.
            return "infNFe";
        }

        public override void CarregaXmlSefaz()
        {
            base.CarregaXmlSefaz();

            // The QR generator depends on Versao: 4 or above uses QRCodeNFeV2, anything lower uses
            // QRCodeNFeV1.
            var versao = float.Parse(Versao, CultureInfo.InvariantCulture);

            if (versao >= 4f)
            {
                QRCode = new QRCodeNFeV2();
            }
            else
            {
                QRCode = new QRCodeNFeV1();
            }

            // The QR code's consultation address, token (CSC) and token id come from Sefaz.xml.
            QRCode.BaseUrl = BuscaValorChaveSefaz("qrcode_url");
            QRCode.Token = BuscaValorChaveSefaz("qrcode_token");
            // Only a missing key (null) falls back to id 1. A present but non-numeric value makes
            // int.Parse throw.
            QRCode.IdToken = int.Parse(BuscaValorChaveSefaz("qrcode_idtoken") ?? "1");
        }

        protected override void GerarLote()
        {
            var versao = float.Parse(Versao, CultureInfo.InvariantCulture);

            // The batch root carries the NF-e namespace and the same versao. indSinc is fixed at
            // 0, which leads AutorizaNFeResposta to read a receipt number (nRec) rather than a
            // protocol.
            string lote = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                  "<enviNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + Versao + "\">" +
                  "<idLote>" + LoteId.PadLeft(12, '0') + "</idLote>" +
                  "<indSinc>0</indSinc>";

            // Xml must have no XML declaration of its own here, or the batch becomes invalid.
            // SignXml's output meets this.
            lote += Xml;

            lote += "</enviNFe>";

            Xml = lote;
        }

        public override void SendToWebService()
        {
            var versao = float.Parse(Versao, CultureInfo.InvariantCulture);

            // Version 4 services take the batch directly. Older ones need an nfeCabecMsg header
            // carrying cUF and versaoDados.
            if (versao >= 4f)
            {
                NFeAutorizacao4.NFeAutorizacao4 sefazService = new NFeAutorizacao4.NFeAutorizacao4();

                sefazService.Url = WebServiceUrl;

                // A request without a certificate is still sent, just without a client
                // certificate.
                if (Certificate.X509Certificate != null)
                {
                    sefazService.ClientCertificates.Add(Certificate.X509Certificate);
                }

                //Carrega a requisição
                XmlDocument xmlRequest = new XmlDocument();
                xmlRequest.XmlResolver = null;
                // Insignificant whitespace is dropped when loading, so only the element tree is
                // posted.
                xmlRequest.PreserveWhitespace = false;
                xmlRequest.LoadXml(Xml);
                var _xmlReturn = sefazService.nfeAutorizacaoLote(xmlRequest.DocumentElement);

                Resposta = new AutorizaNFeResposta(_xmlReturn.OuterXml);
            }
            else
            {
                NFeAutorizacao.nfeCabecMsg nfeCabecMsg = new NFeAutorizacao.nfeCabecMsg();
                nfeCabecMsg.cUF = cUf;
                nfeCabecMsg.versaoDados = Versao;

                NFeAutorizacao.NfeAutorizacao sefazService = new NFeAutorizacao.NfeAutorizacao();
                sefazService.nfeCabecMsgValue = nfeCabecMsg;

                sefazService.Url = WebServiceUrl;

                if (Certificate.X509Certificate != null)
                {
                    sefazService.ClientCertificates.Add(Certificate.X509Certificate);
                }

                //Carrega a requisição
                XmlDocument xmlRequest = new XmlDocument();
                xmlRequest.XmlResolver = null;
                xmlRequest.PreserveWhitespace = false;
                xmlRequest.LoadXml(Xml);

                var _xmlReturn = sefazService.nfeAutorizacaoLote(xmlRequest.DocumentElement);
                Resposta = new AutorizaNFeResposta(_xmlReturn.OuterXml);
            }
        }

        public AutorizaNFeResposta EnviaNFCe()
        {
            // Only the file name is validated. Any other failure surfaces from SendRequest itself.
            if (NomeArquivoXml != string.Empty)
            {
                SendRequest();
                return Resposta;
            }
            else
            {
                throw new Exception("Informe o nome do arquivo xml a ser processado.");
            }
        }


        #endregion
    }
}
