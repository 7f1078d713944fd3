/*
 * Runs a line-oriented command console. Commands passed as program arguments run first; after
 * that, commands are read from standard input after a ">> " prompt until a command asks to close
 * or reading times out. Input.ReadCommandLineArgs splits the text into commands, and the first
 * word of each is looked up in BaseCommandFactory. The command's result, or an error, is written
 * to the console through an output object that receives the current Parsing flag. The constructor
 * must run first, since it fills the static command and output-format registries that this lookup
 * and the outputs rely on.
 */
using System;
using System.Net;
using System.Security.Authentication;
using System.Threading;
using renlatra.Command;
using renlatra.IO;

namespace renlatra
{
    internal class MainWindow
    {
        /// <summary>
        /// Set only by Close. Both loops in Run test it before taking the next command, so the
        /// command in progress finishes first.
        /// </summary>
        private bool CloseRequest;
        /// <summary>
        /// Copied onto every output object before it is flushed.
        /// </summary>
        public bool Parsing;
        /// <summary>
        /// Holds the text of the current interactive line. A new line is read only when this is
        /// empty, so any text that Input.ReadCommandLineArgs leaves in it is processed before the
        /// next prompt.
        /// </summary>
        private string CommandLine = string.Empty;
        /// <summary>
        /// Passed to Reader.ReadLine; -1 is the starting value, and a TimeoutException from the
        /// read ends Run.
        /// </summary>
        public int Timeout = -1;

        public MainWindow()
        {
            // Changes the process-wide ServicePointManager setting to TLS 1.2 for connections made
            // afterwards.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            RegisterCommands();
            RegisterOutputFormats();
        }

        public int Run(string[] args)
        {
            if (args.Length > 0) //Quando existe command line arguments
            {
                string commandLine = string.Empty;
                foreach (var item in args)
                {
                    // Arguments are joined with single spaces and a trailing space; for example,
                    // {"a","b"} gives "a b ". Quotes around arguments that contain spaces are not
                    // restored.
                    commandLine += item + " ";
                }

                // Input.ReadCommandLineArgs takes the string by reference. The loop runs until
                // that string is empty or Close has been called.
                while (commandLine.Length > 0 && !CloseRequest)
                {
                    var input = Input.ReadCommandLineArgs(ref commandLine);
                    ProcessCommandLine(input);
                }
            }
            while (!CloseRequest)
            {
                if (CommandLine == string.Empty)
                {
                    Console.WriteLine();
                    Console.Write(">> ");
                    try
                    {
                        CommandLine = Reader.ReadLine(Timeout);
                    }
                    catch (TimeoutException)
                    {
                        // A timed-out read ends the session, and Run returns 0 just as on a normal
                        // exit.
                        break; //timeout
                    }
                }
                var input = Input.ReadCommandLineArgs(ref CommandLine); // ler linha de comando 
                ProcessCommandLine(input);
            }
            // Always 0, whether commands failed or not.
            return 0;
        }

        private void ProcessCommandLine(string[] input)
        {
            // An empty command produces no output at all, because nothing runs unless arg has at
            // least one item.
            CommandLineArgs arg = new CommandLineArgs(input, 0);
            if (arg.Length > 0)
            {
                try
                {
                    var cmd = BaseCommandFactory.GetCommand(arg[0]);
                    if (cmd != null)
                    {
                        try
                        {
                            // Failures inside the command are reported as a CommandErrorOutput
                            // tied to that command; the normal output is written only when Run
                            // returns.
                            CommandResponseOutput output = cmd.Run(arg);
                            output.AddWriter(Console.Out);
                            output.Parsing = Parsing;
                            output.Flush();
                        }
                        catch(Exception ex)
                        {
                            CommandErrorOutput output = new CommandErrorOutput(cmd, ex.Message);
                            output.AddWriter(Console.Out);
                            output.Parsing = Parsing;
                            output.Flush();
                        }
                    }
                    else
                    {
                        // An unknown name is reported, and processing continues with the next
                        // command.
                        RuntimeErrorOutput output = new RuntimeErrorOutput(Console.Out, "Command \"" + arg[0] + "\" does not exist.");
                        output.Parsing = Parsing;
                        output.Flush();
                    }
                }
                catch (Exception ex)
                {
                    // Reports errors from the lookup, and from writing the outputs above, as a
                    // runtime error.
                    RuntimeErrorOutput output = new RuntimeErrorOutput(Console.Out, ex.Message);
                    output.Parsing = Parsing;
                    output.Flush();
                }
            }
        }

        public void Close()
        {
            CloseRequest = true;
        }

        public string Version()
        {
            return "1.0.0.12";
        }

        /// <summary>
        /// Registra os comandos disponíveis
        /// </summary>
        private void RegisterCommands()
        {
            // ExitCommandFactory, ParsingCommandFactory and TimeoutCommandFactory are given this
            // instance, which exposes Close, Parsing and Timeout; the version factory receives the
            // text returned by Version.
            BaseCommandFactory.Register(new ExitCommandFactory(this));
            BaseCommandFactory.Register(new HelpCommandFactory());
            BaseCommandFactory.Register(new HideCommandFactory());
            BaseCommandFactory.Register(new EncodingCommandFactory());
            BaseCommandFactory.Register(new ParsingCommandFactory(this));
            BaseCommandFactory.Register(new VersionCommandFactory(Version()));
            BaseCommandFactory.Register(new ParentWindowHandleFactory());
            BaseCommandFactory.Register(new NFeStatusServicoFactory());
            BaseCommandFactory.Register(new ConsultaCadastroFactory());
            BaseCommandFactory.Register(new ManifestacaoDestinatarioFactory());
            BaseCommandFactory.Register(new DownloadDFeFactory());
            BaseCommandFactory.Register(new DownloadLoteDFeFactory());
            BaseCommandFactory.Register(new DownloadCTeFactory());
            BaseCommandFactory.Register(new DownloadLoteCTeFactory());
            BaseCommandFactory.Register(new Command.NFCe.AssinaNFCeFactory());
            BaseCommandFactory.Register(new Command.NFCe.ValidaNFCeFactory());
            BaseCommandFactory.Register(new Command.NFCe.TransmiteNFCeFactory());
            BaseCommandFactory.Register(new Command.NFCe.ConsultaNFCeFactory());
            BaseCommandFactory.Register(new Command.NFCe.CancelaNFCeFactory());
            BaseCommandFactory.Register(new TimeoutCommandFactory(this));
            BaseCommandFactory.Register(new CertificateFactory());
            BaseCommandFactory.Register(new Command.NFe.InutilizaNFeFactory());
            BaseCommandFactory.Register(new EmailCommandFactory());
            BaseCommandFactory.Register(new DbCommandFactory());
            BaseCommandFactory.Register(new CepCommandFactory());
            BaseCommandFactory.Register(new SecurityProtocolCommandFactory());
            BaseCommandFactory.Register(new XmlHttpRequestCommandFactory());
            BaseCommandFactory.Register(new Command.MDFe.AssinaMDFeFactory());
            BaseCommandFactory.Register(new Command.MDFe.ValidaMDFeFactory());
            BaseCommandFactory.Register(new Command.MDFe.TransmiteMDFeFactory());
            BaseCommandFactory.Register(new Command.MDFe.ConsultaMDFeFactory());
            BaseCommandFactory.Register(new Command.MDFe.EventoMDFeFactory());
        }

        /// <summary>
        /// Registra formatos para o output
        /// </summary>
        private void RegisterOutputFormats()
        {
            // Registers the formats an output can be written in; as with commands, the registry is
            // static and shared by the whole process.
            ResponseFormatFactory.Register(new DictionaryResponseFormatFactory());
            ResponseFormatFactory.Register(new TextResponseFormatFactory());
            ResponseFormatFactory.Register(new CSVResponseFormatFactory());
            ResponseFormatFactory.Register(new RawXmlResponseFormatFactory());
            ResponseFormatFactory.Register(new XmlResponseFormatFactory());
            ResponseFormatFactory.Register(new JsonResponseFormatFactory());
        }
    }
}
