using System;
using System.Security.Cryptography.X509Certificates;

namespace nfec
{
    class Certificado
    {
        /// <summary>
        /// Busca no repositório pessoal (CurrentUser "MY") o certificado de assinatura digital com o
        /// número de série dado; com série vazia o usuário escolhe na lista. Nunca devolve null: sem
        /// certificado devolve um X509Certificate2 vazio.
        /// </summary>
        public X509Certificate2 BuscaNroSerie(string nroSerie)
        {
            X509Certificate2 certificado = new X509Certificate2();

            try
            {
                X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);

                X509Certificate2Collection assinatura = store.Certificates.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, false);
                X509Certificate2Collection encontrados;

                if (nroSerie == string.Empty)
                    encontrados = X509Certificate2UI.SelectFromCollection(assinatura, "Certificados Digitais", "Selecione o Certificado Digital para uso no aplicativo", X509SelectionFlag.SingleSelection);
                else
                    encontrados = assinatura.Find(X509FindType.FindBySerialNumber, nroSerie, false);

                if (encontrados.Count > 0)
                    certificado = encontrados[0];

                store.Close();
            }
            catch (Exception)
            {
            }

            return certificado;
        }
    }
}
