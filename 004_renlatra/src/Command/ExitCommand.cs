/*
 * Closes the application's main window when any of several English or Portuguese exit words is
 * typed. The factory keeps the window it was constructed with and passes it to every ExitCommand
 * it creates.
 */
using System.Windows;

using renlatra.IO;

namespace renlatra.Command
{
    class ExitCommand : BaseCommand
    {
        private MainWindow MainWin;

        public ExitCommand(MainWindow main) : base("Exit")
        {
            MainWin = main;
        }

        protected override CommandResponseOutput Execute(CommandLineArgs args)
        {
            // The close is requested before the empty response object is built and returned.
            MainWin.Close();
            return new CommandResponseOutput(this);
        }
    }

    class ExitCommandFactory : BaseCommandFactory
    {
        private MainWindow MainWin;

        public ExitCommandFactory(MainWindow main)
        {
            MainWin = main;
        }

        public override BaseCommand Create()
        {
            return new ExitCommand(MainWin);
        }

        public override string[] GetCommandKeys()
        {
            return new string[]
            {
                "exit",
                "quit",
                "close",
                "end",                
                "sair",
                "fechar",
                "tchau",
                "bye"
            };
        }
    }
}
