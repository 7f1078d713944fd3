/*
 * Requests one NF-e by access key from the DistribuicaoDFe service on behalf of a CNPJ or CPF. The
 * three input properties normalise what callers type, and GenerateXml assembles the distDFeInt
 * request from them. SendToWebService posts its root element to nfeDistDFeInteresse and wraps the
 * answer as DistribuicaoDFeResposta. EnviaConsulta requires a taxpayer id and a key before calling
 * the inherited SendRequest.
 */
using System;
using System.Xml;
using Sefaz.WebServices;

namespace Sefaz.WebServices
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ProgId("Sefaz.DistribuicaoDFe")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class DistribuicaoDFe : SefazRequisicao
    {
        public DistribuicaoDFeResposta Resposta { get; private set; }

        private string _Cnpj;
        public string Cnpj {
            get { return _Cnpj; }
            // Null becomes empty. Any other non-empty value loses dots, dashes, slashes and
            // spaces, is left-padded with zeros to 14 characters and then cut to its last 14. For
            // example, "12.345.678/0001-90" becomes "12345678000190", "123" becomes
            // "00000000000123", and a 15-character input keeps only its last 14.
            set {
                _Cnpj = value;
                if (_Cnpj == null) {
                    _Cnpj = string.Empty;
                } else if (_Cnpj != string.Empty) {
                    _Cnpj = _Cnpj.Replace(".", string.Empty).Replace("-", string.Empty).Replace("/", string.Empty).Replace(" ", string.Empty);
                    _Cnpj = _Cnpj.PadLeft(14, '0');
                    _Cnpj = _Cnpj.Substring(_Cnpj.Length - 14, 14);
                }
            }
        }

        private string _Cpf;
        public string Cpf {
            get { return _Cpf; }
            // Same normalisation as Cnpj with width 11: "123.456.789-09" becomes "12345678909",
            // "42" becomes "00000000042", and longer input keeps its last 11 characters.
            set {
                _Cpf = value;
                if (_Cpf == null) {
                    _Cpf = string.Empty;
                } else if (_Cpf != string.Empty) {
                    _Cpf = _Cpf.Replace(".", string.Empty).Replace("-", string.Empty).Replace("/", string.Empty).Replace(" ", string.Empty);
                    _Cpf = _Cpf.PadLeft(11, '0');
                    _Cpf = _Cpf.Substring(_Cpf.Length - 11, 11);
                }
            }
        }

        private string _ChaveAcessoNFe;
        public string ChaveAcessoNFe {
            get { return _ChaveAcessoNFe; }
            set {
                _ChaveAcessoNFe = value;
                if (_ChaveAcessoNFe == null) {
                    _ChaveAcessoNFe = string.Empty;
                }
                // Runs after the null check, so Replace always has a string. Separators are
                // removed, but unlike Cnpj and Cpf the key is neither padded nor truncated.
                _ChaveAcessoNFe = _ChaveAcessoNFe.Replace(".", string.Empty).Replace(" ", string.Empty).Replace("-", string.Empty).Replace("/", string.Empty);
            }
        }

        public DistribuicaoDFe() : base("DistribuicaoDFe")
        {
            // Going through the setters leaves all three as empty strings, which is the value
            // GenerateXml and EnviaConsulta treat as not set.
            Cnpj = string.Empty;
            Cpf = string.Empty;
            ChaveAcessoNFe = string.Empty;
        }

        public override void GenerateXml()
        {
            // cUFAutor takes the inherited cUf, and tpAmb takes the enum's integer value.
            this.Xml = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                "<distDFeInt xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + this.Versao + "\">" +
                "<tpAmb>" + (int)this.Ambiente + "</tpAmb>" +
                "<cUFAutor>" + cUf + "</cUFAutor>";

            // When both are set, only CNPJ is written; CPF is used only when Cnpj is empty.
            if (Cnpj != string.Empty)
            {
                this.Xml += "<CNPJ>" + Cnpj + "</CNPJ>";
            }
            else if (Cpf != string.Empty)
            {
                this.Xml += "<CPF>" + Cpf + "</CPF>";
            }

            // Without a key no consChNFe block is written, although EnviaConsulta will not send in
            // that case.
            if (ChaveAcessoNFe != string.Empty)
            {
                this.Xml += "<consChNFe><chNFe>" + ChaveAcessoNFe + "</chNFe></consChNFe>";
            }

            this.Xml += "</distDFeInt>";
        }

        public override void SendToWebService()
        {
            // No header object is set on this client; it gets only the URL and, when loaded, the
            // certificate.
            Sefaz.NFeDistribuicaoDFe.NFeDistribuicaoDFe nfeDistribuicaoDFe = new Sefaz.NFeDistribuicaoDFe.NFeDistribuicaoDFe();

            nfeDistribuicaoDFe.Url = this.WebServiceUrl;
            if (this.Certificate.X509Certificate != null)
            {
                nfeDistribuicaoDFe.ClientCertificates.Add(this.Certificate.X509Certificate);
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.PreserveWhitespace = false;
            // With PreserveWhitespace off, the string is loaded and only its root element is sent.
            xmlDoc.LoadXml(this.Xml);
            XmlNode result = nfeDistribuicaoDFe.nfeDistDFeInteresse(xmlDoc.DocumentElement);
            this.Resposta = new DistribuicaoDFeResposta(result.OuterXml);
        }

        public DistribuicaoDFeResposta EnviaConsulta()
        {
            // Example: Cpf "12345678909" with an empty Cnpj and a non-empty key passes. A Cnpj
            // with an empty key throws.
            if ((Cnpj != string.Empty || Cpf != string.Empty) && ChaveAcessoNFe != string.Empty)
            {
                this.SendRequest();
                return this.Resposta;
            }
            else {
                throw new Exception("Informe o CNPJ ou CPF e a chave de acesso da nota fiscal a consultar.");
            }
        }
    }
}
