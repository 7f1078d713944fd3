/*
 * Exception thrown by the certificate signing code. Every constructor sets Source to
 * "Sefaz.SignatureException", and the parameterless one supplies a default Portuguese message.
 */
using System;

namespace Sefaz.Certificates
{
    class SignatureException : Exception
    {
        public SignatureException() : base("Erro desconhecido ao assinar o documento.")
        {
            Initialize();
        }

        public SignatureException(string message) : base(message)
        {
            Initialize();
        }

        public SignatureException(string message, Exception innerException) : base(message, innerException)
        {
            Initialize();
        }

        private void Initialize()
        {
            Source = "Sefaz.SignatureException";
        }
    }
}
