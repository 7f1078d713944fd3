/*
 * Drives one web-service submission through a file-based pipeline: generate the request XML, sign
 * it, validate it against an XSD, send it, then parse the reply. Submit is the only public entry
 * point; subclasses supply the request body, signed tag name, schema and service names, and the
 * transport in CallWebService. Every stage reads or writes a company directory using the same
 * GetXmlName file name, so the generated, signed and returned documents sit side by side in three
 * folders. Failures surface as exceptions that carry lists of items for signature, validation or
 * web-service errors.
 */
using GalveTix.General;
using GalveTix.Exceptions;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System;

namespace GalveTix.WebServices
{
    public abstract class WebServiceModel
    {
        /// <summary>
        /// Receives the signed XML text rather than a file path and returns the raw response body,
        /// which Submit saves and then parses.
        /// </summary>
        protected abstract string CallWebService(string xml);
        public void Submit()
        {
            string xml;
            // Generation happens only while Situacao is zero; any other value skips it and
            // re-reads the saved file, e.g. a second Submit after Situacao became 1 re-signs the
            // file written the first time.
            if (this.Situacao == 0)
            {
                xml = this.GenerateXml();                
                File.WriteAllText(Emissor.Empresa.DiretorioXmlGerado + this.GetXmlName() + ".xml", xml);
                this.Situacao += 1;
            }            
            
            // Signing always starts from the file on disk, so that file must already exist under
            // this name even when generation was skipped.
            xml = File.ReadAllText(Emissor.Empresa.DiretorioXmlGerado + this.GetXmlName() + ".xml");
            xml = this.SignXml(xml);
            File.WriteAllText(Emissor.Empresa.DiretorioXmlAssinado + this.GetXmlName() + ".xml", xml);

            // Validation reads the signed file written just above, so that write must come first;
            // ValidateSchemas throws instead of returning false, so the call only runs on valid
            // XML.
            if (this.ValidateSchemas(Emissor.Empresa.DiretorioXmlAssinado + this.GetXmlName() + ".xml"))
            {
                string strRetorno = this.CallWebService(xml);
                string pathRetorno = Emissor.Empresa.DiretorioXmlRetorno + this.GetXmlName() + ".xml";
                // The reply is saved before it is parsed, so it stays on disk even if ReadErrors
                // throws.
                File.WriteAllText(pathRetorno, strRetorno);
                // The base ReadErrors either throws or returns false, so ReadReturnedXml runs
                // whenever no error item was collected; an override returning true skips it.
                if (!this.ReadErrors(strRetorno))
                {
                    this.ReadReturnedXml(strRetorno);
                }
            }
        }
        protected int Situacao { get; set; }



        protected virtual string GenerateXml()
        {
            return string.Empty;
        }
        protected virtual string SignXml(string xml)
        {
            // A missing certificate triggers one manual lookup; if it is still null afterwards, a
            // SignatureException with a single item is thrown.
            if (Emissor.Certificado == null)
            {
                Emissor.BuscaCertificadoManual();
            }

            if (Emissor.Certificado != null)
            {
                AssinaturaDigital AssinaDoc = new AssinaturaDigital();
                int retAss = AssinaDoc.Assinar(xml, this.GetSignedTagName(), Emissor.Certificado);
                // Assinar returns 0 on success; any other code becomes a SignatureException whose
                // message and single item both hold the signer's result message.
                if (retAss == 0)
                {
                    return AssinaDoc.XMLStringAssinado;
                }
                else
                {
                    var exception = new SignatureException(AssinaDoc.mensagemResultado);
                    exception.errors.Add(new SignatureExceptionItem(AssinaDoc.mensagemResultado));
                    throw exception;
                }
            }
            else
            {
                var exception = new SignatureException("Nenhum certificado foi encontrado.");
                exception.errors.Add(new SignatureExceptionItem("Nenhum certificado foi encontrado."));
                throw exception;
            }
        }

        protected virtual string GetSignedTagName()
        {
            return string.Empty;
        }

        protected virtual bool ReadErrors(string strXml)
        {
            /* Primeiro ele pega tudo da tag MensagemRetorno para encontrar tags erro */
            XmlFile xmlContent = new XmlFile(strXml);
            // Each node is checked in turn; every non-empty Codigo adds one item built from the
            // current node, and all items are thrown together after the loop.
            XmlFile messages = new XmlFile(xmlContent.getAllTags("//#MensagemRetorno"));

            WebServiceException exception = null;

            while(!messages.endOfFile())
            {
                string error = messages.getTagText("#Codigo");
                if (error != null && error != string.Empty)
                {
                    // Code A0000 ends the scan at once with false, even if items were already
                    // gathered from earlier nodes.
                    if(error == "A0000")
                    {
                        return false;
                    }
                    if (exception == null)
                        exception = new WebServiceException("Um erro ocorreu ao transmitir o xml para o web service " + this.GetWebServiceName() + ".");
                    exception.errors.Add(new WebServiceExceptionItem(messages));
                }
                messages.nextNode();
            }

            if (exception != null && exception.errors.Count > 0)
            {
                throw exception;
            }

            return false;
        }

        protected virtual void ReadReturnedXml(string strXml)
        {
            
        }

        public abstract string GetXmlName();
        protected abstract string GetWebServiceName();
        protected abstract string GetSchemaName();

        protected string GetWebServiceUrl()
        {
            return Config.getWebServiceUrl(this.GetWebServiceName());
        }

        /// <summary>
        /// Builds a fixed header with versao and versaoDados both set to 20.01, its lines joined by
        /// Environment.NewLine.
        /// </summary>
        protected string GetXmlHeader()
        {
            string xml = string.Empty;
            xml += "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + System.Environment.NewLine;
            xml += "<cabecalho xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" versao=\"20.01\" xmlns=\"http://www.nfse-tecnos.com.br/nfse.xsd\">" + System.Environment.NewLine;
            xml += "    <versaoDados>20.01</versaoDados>" + System.Environment.NewLine;
            xml += "</cabecalho>";            
            return xml;
        }

        protected virtual bool ValidateSchemas(string pathXml)
        {
            SchemaValidator validator = new SchemaValidator();
            // The schema path is DiretorioSchema plus GetSchemaName plus ".xsd", and every
            // validator error is copied into one ValidationException.
            bool valid = validator.validateXml(pathXml, Emissor.Empresa.DiretorioSchema + GetSchemaName() + ".xsd");
            if (!valid)
            {
                var exception = new ValidationException("Ocorreram erros ao validar o xml " + pathXml);
                foreach (ValidationExceptionItem error in validator.errors)
                {
                    exception.errors.Add(error);
                }
                throw exception;
            }
            return valid;
        }
    }
}
