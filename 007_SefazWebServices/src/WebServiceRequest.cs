using System;
using System.Xml;
using Sefaz.Certificates;
using System.Security.Cryptography.X509Certificates;
using Sefaz.Xml;
using System.IO;

namespace Sefaz.WebServices
{
    /// <summary>
    /// Representa a classe 'base' para requisições de todos os webservices.
    /// </summary>
    public abstract class WebServiceRequest
    {
        /// <summary>
        /// Certificado para assinar a requisição.
        /// </summary>
        public Certificate Certificate { get; private set; }

        /// <summary>
        /// Holds the generated XML, which SignXml then replaces with the signed version.
        /// </summary>
        public string Xml { get; set; }

        /// <summary>
        /// Construtor.
        /// </summary>
        public WebServiceRequest()
        {
            // Each request gets its own certificate holder.
            Certificate = new Certificate();
        }

        /// <summary>
        /// Retorna o caminho do schema que será utilizado para validação do XML.
        /// Este valor será utilizado pelo método 'virtual' <see cref="ValidateXml"/>
        /// Deve ser sobrecarregado sempre que for necessário.
        /// </summary>
        /// <returns>Caminho do schema que será utilizado para validação do XML</returns>
        protected virtual string GetSchemaPath()
        {
            return String.Empty;
        }

        /// <summary>
        /// Retorna o nome da tag devido a ser assinada no XML, 
        /// esta informação será utiliza na assinatura do XML no método <see cref="SignXml"/>
        /// </summary>
        /// <returns>Nome da tag a ser assinada.</returns>
        protected virtual string GetSignTagName()
        {
            return String.Empty;
        }

        /// <summary>
        /// Gera o XML da requisição para o WebService.
        /// Método obrigatorio, deve ser sobrecarregado por todas as classes que utilizam este método.
        /// </summary>
        public abstract void GenerateXml();

        /// <summary>
        /// Valida o XML em relação ao schema especificado.
        /// </summary>
        /// <returns>Instância de <see cref="SchemaValidator"/> com o resultado da validação do Xml.</returns>
        public virtual SchemaValidator ValidateXml()
        {
            String schemaPath = GetSchemaPath();

            SchemaValidator Validator = new SchemaValidator();

            // An empty path or a missing schema file means no validation is performed.
            if (File.Exists(schemaPath))
                Validator.ValidateXml(Xml, schemaPath);

            return Validator;
        }

        /// <summary>
        /// Assina o XML.
        /// </summary>
        public virtual void SignXml()
        {
            // Se o XML não deve ser assinado
            if (GetSignTagName() == String.Empty)
                return;

            // Se certificado informado não é valido.
            if (!Certificate.ValidateCertificate())
            {
                // Exibe janela de busca de certificados.
                Certificate.X509Certificate = CertificateManager.SearchManually();
            }

            // Assina o XML.
            if (Certificate.ValidateCertificate())
            {
                // Replaces Xml with the signed document; the tag name selects the element to sign.
                Xml = Certificate.Sign(Xml, GetSignTagName());
            }
            else
            {
                // Reached when neither the configured certificate nor the manual search gave a
                // valid one.
                throw new SignatureException("Certificado inválido ou não encontrado.");
            }
        }

        /// <summary>
        /// Envia o XML da requisição para o webservice
        /// </summary>
        public abstract void SendToWebService();

        /// <summary>
        /// Base flow without configuration loading: generate, sign, validate, then always send.
        /// </summary>
        protected virtual void SendRequest()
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

                throw (new ValidationException(Validator.Errors));
            }

            // Envio para o webservice
            SendToWebService();
        }
    }
}
