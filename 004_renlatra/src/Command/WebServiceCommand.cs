/*
 * Base class for web-service commands. Its Prepare parses the output, certificate and apelido
 * parameters shared by those commands, so a subclass that overrides Prepare must call base.Prepare
 * to have them set.
 */
namespace renlatra.Command
{
    abstract class WebServiceCommand : BaseCommand
    {
        public CommandParam OutputParam { get; private set; }
        public CommandParam CertificateParam { get; private set; }
        public CommandParam ApelidoParam { get; private set; }

        public WebServiceCommand(string commandName) : base(commandName)
        {
        }

        protected override void Prepare(CommandLineArgs args)
        {
            base.Prepare(args);

            // Each parameter accepts an English or Portuguese alias where two keys are listed.
            OutputParam = new CommandParam(args, new string[] { "output", "out" });
            CertificateParam = new CommandParam(args, new string[] { "certificate", "certificado" }, 1);
            ApelidoParam = new CommandParam(args, "apelido", 1);
        }
    }
}
