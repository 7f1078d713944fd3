/*
 * Sets or toggles the main window's Parsing flag and reports the new state in plain text. The
 * factory passes the window it was constructed with to each ParsingCommand.
 */
using renlatra.IO;

namespace renlatra.Command
{
    class ParsingCommand : BaseCommand
    {
        private MainWindow MainWin;
        private string Param;

        public ParsingCommand(MainWindow main) : base("Parsing")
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

            // Reset on every Prepare so a value from an earlier run cannot leak into this one.
            Param = string.Empty;

            CommandParam param = new CommandParam(args);
            if (param.Exists)
            {
                Param = param.Values[0];
            }
        }

        protected override CommandResponseOutput Execute(CommandLineArgs args)
        {
            string param = Param.ToLower();
            bool enable;

            // Words are matched after lower-casing, so "ON" and "Enabled" both turn parsing on.
            if (param == "true" || param == "1" || param == "on" || param == "enable" || param == "enabled")
            {
                enable = true;
            }
            else if (param == "false" || param == "0" || param == "off" || param == "disable" || param == "disabled")
            {
                enable = false;
            }
            else
            {
                // Any other argument, including none at all, flips the current state.
                enable = !MainWin.Parsing;
            }

            MainWin.Parsing = enable;

            var output = new CommandResponseOutput(this);
            // The new state is also carried on the response object itself, not just in the text
            // value.
            output.Parsing = enable;
            output.Values["parsing"] = "parsing " + (enable ? "enabled" : "disabled");

            return output;
        }
    }

    class ParsingCommandFactory : BaseCommandFactory
    {
        private MainWindow MainWin;

        public ParsingCommandFactory(MainWindow main)
        {
            MainWin = main;
        }

        public override BaseCommand Create()
        {
            return new ParsingCommand(MainWin);
        }

        public override string[] GetCommandKeys()
        {
            return new string[] {
                "parsing",
                "parse"
            };
        }
    }
}
