/*
 * Provides help text, either this command's own or that of another command found by name through
 * BaseCommandFactory. The target's Help method writes into a BufferedOutput over a StringWriter.
 * The collected text is then returned as the single "help" value in plain-text format.
 */
using System;
using System.IO;
using System.Windows;

using renlatra.IO;

namespace renlatra.Command
{
    class HelpCommand : BaseCommand
    {
        /// <summary>
        /// Stays empty for a plain "help", since only a name argument sets it.
        /// </summary>
        string RequestedCommandName = String.Empty;
        string[] CommandArgs;
        int CommandOffset;

        public HelpCommand() : base("Help")
        {
        }

        public override ResponseFormat DefaultResponseFormat()
        {
            return new TextResponseFormat();
        }

        /// <summary>
        /// "help name" gives the Help text of that command; plain "help" gives this command's own.
        /// </summary>
        protected override CommandResponseOutput Execute(CommandLineArgs args)
        {
            CommandParam name = new CommandParam(args);
            BaseCommand command = this;
            if (name.Exists)
            {
                RequestedCommandName = name.Values[0];
                // GetCommand returns null for an unregistered name, which is reported with the
                // requested name.
                command = BaseCommandFactory.GetCommand(RequestedCommandName);
                if (command == null)
                    throw new Exception("Command \"" + RequestedCommandName + "\" does not exist.");
            }

            StringWriter text = new StringWriter();
            // The text is read only after the using block has disposed the BufferedOutput.
            using (BufferedOutput help = new BufferedOutput(text))
            {
                // A command's Help returns false when it has no help text to offer.
                if (!command.Help(help))
                    throw new Exception("Command \"" + RequestedCommandName + "\" has no help.");
            }

            CommandResponseOutput output = new CommandResponseOutput(this);
            // TrimEnd drops the newline left by the last WriteLine.
            output.Values["help"] = text.ToString().TrimEnd();
            return output;
        }

        public override bool Help(BufferedOutput output)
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
