/*
 * Reports the version string that the factory received at construction. The factory hands that
 * string to every VersionCommand it creates, and the reply is plain text.
 */
using System;

using renlatra.IO;

namespace renlatra.Command
{
    class VersionCommand : BaseCommand
    {
        public String Version { get; private set; }

        public VersionCommand(String version) : base("Version")
        {
            Version = version;
        }

        public override ResponseFormat DefaultResponseFormat()
        {
            return new TextResponseFormat();
        }

        protected override CommandResponseOutput Execute(CommandLineArgs args)
        {
            CommandResponseOutput output = new CommandResponseOutput(this);
            output.Values["version"] = Version;

            return output;
        }
    }

    class VersionCommandFactory : BaseCommandFactory
    {
        public String Version { get; private set; }

        public VersionCommandFactory(String version)
        {
            Version = version;
        }

        public override BaseCommand Create()
        {
            return new VersionCommand(Version);
        }

        public override string[] GetCommandKeys()
        {
            return new string[] {
                "version",
                "versao"
            };
        }
    }
}
