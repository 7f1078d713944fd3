/*
 * Registers the certificate command under English and Portuguese singular and plural keys, each
 * creating a new CertificateCommand.
 */
namespace renlatra.Command
{
    class CertificateFactory : BaseCommandFactory
    {
        public override BaseCommand Create()
        {
            return new CertificateCommand();
        }

        public override string[] GetCommandKeys()
        {
            return new string[] { "certificate", "certificates", "certificado", "certificados" };
        }
    }
}
