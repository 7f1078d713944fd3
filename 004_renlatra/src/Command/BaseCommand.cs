/*
 * Runs one command in three fixed steps. Prepare reads the shared save and output-format options
 * from the arguments, and the subclass's Execute builds a CommandResponseOutput. FinalizeResponse
 * then picks the display format, writes the response to a file when saving was asked for, and
 * turns leftover arguments into warnings. Subclasses extend Prepare to read their own parameters
 * and call the base version first, because FinalizeResponse reads SaveParam and OutputFormatParam.
 */
using renlatra.IO;
using System.IO;

namespace renlatra.Command
{
    abstract class BaseCommand
    {
        public SaveParam SaveParam;

        public string CommandName { get; private set; }
        public CommandParam OutputFormatParam { get; private set; }

        protected BaseCommand(string commandName)
        {
            this.CommandName = commandName;
        }

        protected virtual void Prepare(CommandLineArgs args)
        {
            this.SaveParam = new SaveParam(args);
            // Any of the four aliases selects the display format, and FinalizeResponse reads only
            // its first value.
            this.OutputFormatParam = new CommandParam(args, new string[] { "outf", "format", "fmt", "output-format" }, 1);
        }

        protected virtual void FinalizeResponse(CommandResponseOutput output, CommandLineArgs args)
        {
            if (this.OutputFormatParam.Exists)
            {
                output.Format = ResponseFormatFactory.GetResponseOutput(this.OutputFormatParam.Values[0]);
            }
            else
            {
                output.Format = this.DefaultResponseFormat();
            }

            if (this.SaveParam.Exists)
            {
                ResponseFormat saveFormat;
                // Saving as xml switches to the raw-xml format when the command left a raw-xml
                // entry in FormatValues, so that stored text is saved instead of the generic
                // key/value wrapping.
                if (this.SaveParam.Format == "xml" && output.FormatValues.ContainsKey("raw-xml"))
                {
                    saveFormat = ResponseFormatFactory.GetResponseOutput("raw-xml");
                }
                else
                {
                    saveFormat = ResponseFormatFactory.GetResponseOutput(this.SaveParam.Format);
                }

                // The save file is written and closed before Run returns, whatever format was
                // chosen for display.
                using (StreamWriter saveWriter = new StreamWriter(this.SaveParam.Filename))
                {
                    saveFormat.Write(saveWriter, output);
                }
            }

            // Anything still in args beyond its first entry is reported. Values directly after the
            // first entry become unknown-value warnings, and every entry starting with '-' becomes
            // an unknown-param warning. With a single entry, no warnings are added.
            if (args.Length > 1)
            {
                foreach (string value in args.GetParamValues(0, 0))
                {
                    output.Warnings.Add("unknown value \"" + value + "\"");
                }
                foreach (string param in args.GetAllParams(0))
                {
                    output.Warnings.Add("unknown param \"" + param + "\"");
                }
            }
        }

        public virtual ResponseFormat DefaultResponseFormat()
        {
            return new XmlResponseFormat();
        }

        public virtual bool Help(BufferedOutput output)
        {
            return false;
        }

        /// <summary>
        /// Execute depends on the fields that Prepare sets, and FinalizeResponse needs the output
        /// that Execute returns, so this order must hold.
        /// </summary>
        public CommandResponseOutput Run(CommandLineArgs args)
        {
            Prepare(args);

            CommandResponseOutput output = Execute(args);

            FinalizeResponse(output, args);

            return output;
        }

        protected abstract CommandResponseOutput Execute(CommandLineArgs args);
    }
}
