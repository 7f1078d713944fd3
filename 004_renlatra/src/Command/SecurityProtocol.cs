/*
 * Sets the process-wide ServicePointManager.SecurityProtocol from -tls and/or -ssl and echoes the
 * chosen versions. Prepare requires at least one of the two parameters, and Execute maps their
 * exact version strings to enum values.
 */
using System;
using System.Net;

using renlatra.IO;

namespace renlatra.Command
{
    class SecurityProtocolCommand : BaseCommand
    {
        private CommandParam TlsParam;
        private CommandParam SslParam;

        public SecurityProtocolCommand(): base("SecurityProtocol")
        {         
        }

        protected override void Prepare(CommandLineArgs args)
        {
            base.Prepare(args);

            TlsParam = new CommandParam(args, "tls", 1, 1);
            SslParam = new CommandParam(args, "ssl", 1, 1);

            // This check is made in Prepare, so the command fails before anything is changed.
            if (!TlsParam.Exists && !SslParam.Exists) {
                throw new Exception("Missing -tls or -ssl params");
            }
        }

        protected override CommandResponseOutput Execute(CommandLineArgs args)
        {
            CommandResponseOutput output = new CommandResponseOutput(this);

            // The Tls12 default is only a starting value, because at least one parameter is
            // guaranteed to overwrite or extend it.
            SecurityProtocolType protocol = SecurityProtocolType.Tls12;

            if (TlsParam.Exists)
            {
                // Matching is exact, so "1.2" is accepted and "1.20" or "TLS1.2" throws.
                if (TlsParam.Values[0] == "1.2") {
                    protocol = SecurityProtocolType.Tls12;
                    output.Values["TLS"] = "1.2";
                }
                else if (TlsParam.Values[0] == "1.1") {
                    protocol = SecurityProtocolType.Tls11;
                    output.Values["TLS"] = "1.1";
                }
                else if (TlsParam.Values[0] == "1.0") {
                    protocol = SecurityProtocolType.Tls;
                    output.Values["TLS"] = "1.0";
                }
                else {
                    throw new Exception("Invalid TLS param");
                }
            }

            if (SslParam.Exists)
            {
                if (SslParam.Values[0] == "3.0") {
                    // With both parameters, SSL3 is OR-ed in, so -tls 1.2 -ssl 3.0 gives
                    // Tls12|Ssl3. SSL alone replaces the value.
                    if (TlsParam.Exists) {
                        protocol |= SecurityProtocolType.Ssl3;
                    }
                    else {
                        protocol = SecurityProtocolType.Ssl3;
                    }
                    output.Values["SSL"] = "3.0";
                }
                else {
                    throw new Exception("Invalid SSL param");
                }
            }

            // This replaces the previous setting entirely and affects connections opened after it.
            ServicePointManager.SecurityProtocol = protocol;

            return output;
        }
    }

    class SecurityProtocolCommandFactory : BaseCommandFactory
    {
        public override BaseCommand Create()
        {
            return new SecurityProtocolCommand();
        }

        public override string[] GetCommandKeys()
        {
            return new string[] {
                "SecurityProtocol"
            };
        }
    }
}
