using System;
using System.Windows;

using renlatra.IO;

namespace renlatra.Command
{
    class HelpCommand : BaseCommand
    {
        string CommandName = String.Empty;
        string[] CommandArgs;
        int CommandOffset;

        public HelpCommand() : base("Help")
        {
        }

        protected override CommandResponseOutput Execute(CommandLineArgs args)
        {
            return new CommandResponseOutput(this);
        }

        public override bool Help(Output_ output)
        {
            output.WriteLine("Type help and the name of the command.");

            return true;
        }
    }

    class HelpCommandFactory : BaseCommandFactory
    {
        public override BaseCommand Create()
        {
            return new HelpCommand();
        }

        public override string[] GetCommandKeys()
        {
            return new string[]
            {
                "help",
                "ajuda"
            };
        }
    }
}
