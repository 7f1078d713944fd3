/*
 * Selects or reports the process-wide certificate held in Certificate.GlobalCertificate and
 * answers with its serial number and expiry, as an aligned key/value list by default. The
 * certificate is found by serial number, only checked when -status is given, or otherwise chosen
 * manually. A PIN can then be attached to its private key.
 */
using renlatra.IO;
using System;
using System.Security.Cryptography.X509Certificates;

namespace renlatra.Command
{
    class CertificateCommand : BaseCommand
    {
        CommandParam SerialNumParam;
        CommandParam PinParam;
        CommandParam StatusParam;
        
        public CertificateCommand() : base("Certificate") { }

        public override ResponseFormat DefaultResponseFormat()
        {
            return new DictionaryResponseFormat();
        }

        protected override void Prepare(CommandLineArgs args)
        {
            base.Prepare(args);

            this.SerialNumParam = new CommandParam(args, 1);
            this.PinParam = new CommandParam(args, new string[] { "pin", "password", "pw" }, 1, 1);
            this.StatusParam = new CommandParam(args, "status", 0, 0);
        }

        protected override CommandResponseOutput Execute(CommandLineArgs args)
        {
            bool ok;
            // A serial number takes precedence over -status, which takes precedence over manual
            // selection.
            if (this.SerialNumParam.Exists)
            {
                ok = Certificate.GlobalCertificate.FindBySerialNumber(this.SerialNumParam.Values[0]);
            } else if (this.StatusParam.Exists)
            {
                ok = !Certificate.GlobalCertificate.Empty;
            }
            else
            {
                ok = Certificate.GlobalCertificate.FindManually();
            }

            //load pin for private key
            if (ok && this.PinParam.Exists && !this.StatusParam.Exists)
            {
                // The PIN is applied only after a successful selection and never in status mode,
                // which only inspects the current certificate.
                Certificate.GlobalCertificate.X509.SetPinForPrivateKey(this.PinParam.Values[0]);
            }

            CommandResponseOutput output = new CommandResponseOutput(this);

            if (ok)
            {
                var x509 = Certificate.GlobalCertificate.X509;
                output.Values["Result"] = "1";
                output.Values["SerialNumber"] = x509.SerialNumber;
                var exp = DateTime.Parse(x509.GetExpirationDateString());
                output.Values["ExpireDate"] = exp.ToString("dd/MM/yyyy HH:mm:ss");
                // ExpireDays is the floored number of days from now to expiry, e.g. 10.7 days left
                // gives 10 and an expiry 3.2 days ago gives -4.
                output.Values["ExpireDays"] = Math.Floor( (exp - DateTime.Now).TotalDays ).ToString();
            }
            else
            {
                output.Values["Result"] = "0";
            }

            return output;
        }
    }
}
