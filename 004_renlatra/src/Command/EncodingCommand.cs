/*
 * Changes the console's output encoding to the encoding named by the command's argument and
 * replies in plain text. Encoding.GetEncoding resolves the name, and an unknown name throws before
 * the console is changed.
 */
using System;
using System.Text;
using renlatra.IO;

namespace renlatra.Command
{
    class EncodingCommand : BaseCommand
    {
        private CommandParam EncodingParam;

        public EncodingCommand() : base("Encoding")
        {
        }

        public override ResponseFormat DefaultResponseFormat()
        {
            return new TextResponseFormat();
        }

        protected override void Prepare(CommandLineArgs args)
        {
            base.Prepare(args);

            EncodingParam = new CommandParam(args, 1);
        }

        protected override CommandResponseOutput Execute(CommandLineArgs args)
        {
            // Checked in Execute rather than Prepare, so the error appears as this command's
            // failure.
            if (!EncodingParam.Exists)
            {
                throw new Exception("missing encoding name.");
            }

            // This affects all later console output of the process, not just this command's reply.
            Console.OutputEncoding = Encoding.GetEncoding(EncodingParam.Values[0]);

            CommandResponseOutput output = new CommandResponseOutput(this);
            output.Values["encoding"] = "encoding set to " + EncodingParam.Values[0];
            return output;
        }
    }

    class EncodingCommandFactory : BaseCommandFactory
    {
        public override BaseCommand Create()
        {
            return new EncodingCommand();
        }

        public override string[] GetCommandKeys()
        {
            return new string[] {
                "encoding"
            };
        }
    }
}
