/*
 * Sets the main window's Timeout from an integer argument and confirms it in plain text. The
 * factory passes its window to each TimeoutCommand.
 */
using System;
using renlatra.IO;

namespace renlatra.Command
{
    class TimeoutCommand : BaseCommand
    {
        private MainWindow MainWin;
        private CommandParam TimeoutParam;

        public TimeoutCommand(MainWindow main) : base("Timeout")
        {
            MainWin = main;
        }

        public override ResponseFormat DefaultResponseFormat()
        {
            return new TextResponseFormat();
        }

        protected override void Prepare(CommandLineArgs args)
        {
            base.Prepare(args);

            TimeoutParam = new CommandParam(args, 1);
        }

        protected override CommandResponseOutput Execute(CommandLineArgs args)
        {
            // Both a missing parameter and a parameter with no value are rejected.
            if (!TimeoutParam.Exists || TimeoutParam.Values.Length == 0)
            {
                throw new Exception("missing timeout value.");
            }

            // int.Parse throws on non-numeric text, leaving the previous timeout unchanged.
            MainWin.Timeout = int.Parse(TimeoutParam.Values[0]);

            CommandResponseOutput output = new CommandResponseOutput(this);
            output.Values["timeout"] = "timeout set to " + TimeoutParam.Values[0];
            return output;
        }
    }

    class TimeoutCommandFactory : BaseCommandFactory
    {
        private MainWindow MainWin;

        public TimeoutCommandFactory(MainWindow main)
        {
            MainWin = main;
        }

        public override BaseCommand Create()
        {
            return new TimeoutCommand(MainWin);
        }

        public override string[] GetCommandKeys()
        {
            return new string[] {
                "timeout"
            };
        }
    }
}
