/*
 * Runs the renlatra console program under mono as a child process and checks its exact output.
 * Start builds the quoted command line and redirects standard input and output. RunBytes writes
 * all of the input, closes it, and collects the output while waiting for the program to end. Run
 * and RunIn decode that as UTF-8 and drop carriage returns. The expectations show the prompt: a
 * response ends with "\n" and the next prompt is "\n>> ". Commands given as program arguments run
 * first and print no prompt. Dir is the shared working folder where the tests write files and name
 * them by relative path. ServiceTests uses Run, RunIn and Dir too.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;

// Starts renlatra.exe as Program does (mono renlatra.exe <args>), feeds standard input and reads
// standard output. The program ends at the end of its input.
public class ConsoleTests
{
    /// <summary>
    /// Fixed folder under the system temp path. Files written there stay between runs and are
    /// shared with ServiceTests.
    /// </summary>
    internal static readonly string Dir = Path.Combine(Path.GetTempPath(), "renlatra-tests");

    /// <summary>Starts renlatra.exe of <paramref name="dir"/> in that folder, or the tests' copy in <see cref="Dir"/>,
    /// on the X display <paramref name="display"/>, or the tests' own.</summary>
    static Process Start(string dir, string display, params string[] args)
    {
        // Created on every start because it is the default working directory, and the process
        // cannot start in a folder that does not exist.
        Directory.CreateDirectory(Dir);
        // With no dir, the tests' own copy of renlatra.exe in the test output folder is used.
        string exe = Path.Combine(dir ?? AppDomain.CurrentDomain.BaseDirectory, "renlatra.exe");
        // Each argument is wrapped in double quotes with inner quotes escaped, so mono passes it
        // as one argument. For example, x"y becomes "x\"y", and a b;c stays one argument.
        ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a.Replace("\"", "\\\"") + "\"")))
        {
            // Both standard streams are redirected, which requires UseShellExecute false. Standard
            // error is not redirected.
            UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = dir ?? Dir
        };
        // When no display is given, the child inherits the tests' DISPLAY.
        if (display != null) info.EnvironmentVariables["DISPLAY"] = display;
        return Process.Start(info);
    }

    static byte[] RunBytes(string dir, string display, string input, params string[] args)
    {
        using (Process p = Start(dir, display, args))
        {
            p.StandardInput.Write(input);
            // Closing standard input is the end of input that ends the program's loop; without it,
            // the program would wait until the time limit.
            p.StandardInput.Close();
            MemoryStream output = new MemoryStream();
            // The copy starts before the wait, so the child can keep writing and never blocks on a
            // full pipe while the test waits for it to exit.
            Task copy = p.StandardOutput.BaseStream.CopyToAsync(output);
            // After its last output Mono can take most of a minute to end the process: its shutdown waits for a
            // parked thread-pool worker whose park times out on its own. So the limit is the commands' time plus that.
            bool ended = p.WaitForExit(180000);
            if (!ended)
            {
                // Mono writes every thread's stack to standard output on SIGQUIT: the failure shows where it waits.
                using (Process quit = Process.Start(new ProcessStartInfo("kill", "-QUIT " + p.Id) { UseShellExecute = false })) quit.WaitForExit();
                // Waits a second for the stack dump to be written, then kills the process if it is
                // still running.
                if (!p.WaitForExit(1000)) p.Kill();
            }
            // The copy completes when the pipe closes, after exit or kill, so output then holds
            // everything, including any stack dump.
            copy.Wait();
            // The assertion comes after the copy, so its message carries the whole output.
            Assert.True(ended, "renlatra did not end within 180 s; it wrote: " + Encoding.UTF8.GetString(output.ToArray()));
            return output.ToArray();
        }
    }

    internal static string Run(string input, params string[] args)
    {
        // Runs the tests' copy in Dir on the tests' own display.
        return RunIn(null, null, input, args);
    }

    internal static string RunIn(string dir, string display, string input, params string[] args)
    {
        // Dropping "\r" lets every expectation use "\n" alone.
        return Encoding.UTF8.GetString(RunBytes(dir, display, input, args)).Replace("\r", "");
    }

    [Fact]
    public void VersionFromArgumentsThenPrompt()
    {
        Assert.Equal("1.0.0.12\n\n>> ", Run("", "version"));
    }

    [Fact]
    public void ExitByEveryKeyEndsTheLoop()
    {
        foreach (string key in new[] { "exit", "quit", "close", "end", "sair", "fechar", "tchau", "bye" })
            Assert.Equal("\n>> ", Run(key + "\nversion\n"));
        // "exit" as an argument ends the program before the first prompt, so nothing at all is
        // printed.
        Assert.Equal("", Run("version\n", "exit"));
    }

    [Fact]
    public void HelpShowsOwnTextOrTheCommandsHelp()
    {
        string output = Run("help\nhelp NFeStatus\nhelp version\nhelp bogus\n");
        Assert.Contains(">> Type help and the name of the command.\n", output);
        // A help lookup by the alias NFeStatus shows both names and the parameter list.
        Assert.Contains(">> Name       : NFeStatusServico, NFeStatus\nParameters : output, certificate, apelido\n", output);
        Assert.Contains(">> error : Command \"version\" has no help.\n", output);
        Assert.Contains(">> error : Command \"bogus\" does not exist.\n", output);
    }

    [Fact]
    public void EncodingChangesTheOutputBytes()
    {
        // The bytes are kept undecoded because, after the switch, the output is no longer UTF-8.
        // Decoding them as code page 1252 makes "Necessário" match only if the program really
        // changed encoding.
        byte[] output = RunBytes(null, null, "encoding windows-1252\nhelp ConsultaCadastro\n");
        string latin1 = Encoding.GetEncoding(1252).GetString(output);
        Assert.Contains("encoding set to windows-1252", latin1);
        Assert.Contains("Necessário informar", latin1);
    }

    [Fact]
    public void ParsingFramesResponsesWarningsAndErrors()
    {
        // Parsing mode frames each response in "<< " lines ending with "<< end". Warnings and the
        // response get their own keys, and an error frame pads its keys to a shorter width.
        string output = Run("parsing on\nversion -x\nbogus\nparsing off\nversion\n");
        Assert.Contains("<< command  : Version\n<< status   : OK\n<< warning  : unknown param \"-x\"\n<< response : 1.0.0.12\n<< end\n", output);
        Assert.Contains("<< status : ERROR\n<< error  : Command \"bogus\" does not exist.\n<< end\n", output);
        // After "parsing off", responses are plain again: the version shows after a prompt, with
        // no frame.
        Assert.EndsWith(">> parsing disabled\n\n>> 1.0.0.12\n\n>> ", output);
    }

    [Fact]
    public void TimeoutEndsThePromptWithoutInput()
    {
        // No input is written and standard input stays open, so only the timeout of 300 can end
        // the prompt.
        using (Process p = Start(null, null, "timeout", "300"))
        {
            Stopwatch watch = Stopwatch.StartNew();
            // ReadToEnd returns only when the program closes its output, that is, when it ends.
            string output = p.StandardOutput.ReadToEnd();
            Assert.True(p.WaitForExit(10000));
            // Checks that the program ended by itself well inside the limits, not by hanging until
            // WaitForExit gave up.
            Assert.True(watch.ElapsedMilliseconds < 8000);
            Assert.Equal("timeout set to 300\n\n>> ", output.Replace("\r", ""));
        }
    }

    [Fact]
    public void ParentHwndTakesANumber()
    {
        // A number is accepted silently with an empty response. "abc" fails to parse, and the
        // error shows the standard number-format exception message.
        Assert.Equal("\n>> \n>> error : Input string was not in a correct format.\n\n>> ", Run("parent-hwnd 123\nparent-hwnd abc\n"));
    }

    [Fact]
    public void SecurityProtocolChecksItsValues()
    {
        // Valid values are echoed as XML; an invalid -tls value and a call without either
        // parameter give their own errors.
        string output = Run("SecurityProtocol -tls 1.0 -ssl 3.0\nSecurityProtocol -tls 2\nSecurityProtocol\n");
        Assert.Contains(">> <SecurityProtocol><TLS>1.0</TLS><SSL>3.0</SSL></SecurityProtocol>\n", output);
        Assert.Contains(">> error : Invalid TLS param\n", output);
        Assert.Contains(">> error : Missing -tls or -ssl params\n", output);
    }

    [Fact]
    public void OutputFormats()
    {
        // One response in five formats. map pads "key : value", text prints values one per line,
        // csv joins them with commas, and json gives an object.
        string output = Run("SecurityProtocol -tls 1.2 -ssl 3.0 -fmt map\nSecurityProtocol -tls 1.2 -ssl 3.0 -fmt text\nSecurityProtocol -tls 1.2 -ssl 3.0 -fmt csv\n" +
                            "SecurityProtocol -tls 1.2 -ssl 3.0 -fmt json\nSecurityProtocol -tls 1.2 -fmt raw-xml\nversion -fmt bogus\n");
        Assert.Contains(">> TLS : 1.2\nSSL : 3.0\n", output);
        Assert.Contains(">> 1.2\n3.0\n", output);
        Assert.Contains(">> 1.2,3.0\n", output);
        Assert.Contains(">> {\"TLS\":\"1.2\",\"SSL\":\"3.0\"}\n", output);
        // Raw-xml prints an empty response, because this command kept no XML document.
        Assert.Contains(">> \n>> ", output); // raw-xml: the command kept no XML document
        Assert.Contains(">> error : Output format bogus does not exist.\n", output);
    }

    [Fact]
    public void TextFormatShowsTheMessageTheCommandKept()
    {
        Directory.CreateDirectory(Dir);
        // Minimal schema: element a in urn:t with one int child b, so b holding "x" is invalid.
        File.WriteAllText(Path.Combine(Dir, "t.xsd"), "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" targetNamespace=\"urn:t\" elementFormDefault=\"qualified\">" +
            "<xs:element name=\"a\"><xs:complexType><xs:sequence><xs:element name=\"b\" type=\"xs:int\"/></xs:sequence></xs:complexType></xs:element></xs:schema>");
        File.WriteAllText(Path.Combine(Dir, "ok.xml"), "<a xmlns=\"urn:t\"><b>1</b></a>");
        File.WriteAllText(Path.Combine(Dir, "bad.xml"), "<a xmlns=\"urn:t\"><b>x</b></a>");
        // Relative file names resolve against Dir, the program's working folder.
        string output = Run("validanfce -xml ok.xml -schema t.xsd\nvalidanfce -xml bad.xml -schema t.xsd\nvalidanfce -xml bad.xml -schema t.xsd -fmt map\n");
        Assert.Contains(">> XML válido.\n", output);
        // In text format the validation message follows "XML inválido." with no separator.
        Assert.Contains(">> XML inválido.The 'urn:t:b' element is invalid", output);
        // The map format shows the same result as the keys valido (0) and erros.
        Assert.Contains(">> valido : 0\nerros  : The 'urn:t:b' element is invalid", output);
    }

    [Fact]
    public void SaveChoosesTheFormatByExtension()
    {
        // Deleting first makes the checks below see only files written by this run.
        foreach (string f in new[] { "s.xml", "s.dat" }) File.Delete(Path.Combine(Dir, f));
        // A .xml name saves the XML; any other extension saves in the format named after the path,
        // here map.
        Run("SecurityProtocol -tls 1.2 -save s.xml\nSecurityProtocol -tls 1.2 -save s.dat map\n");
        Assert.Equal("<SecurityProtocol><TLS>1.2</TLS></SecurityProtocol>", File.ReadAllText(Path.Combine(Dir, "s.xml")));
        // The saved map text has no trailing newline.
        Assert.Equal("TLS : 1.2", File.ReadAllText(Path.Combine(Dir, "s.dat")));
    }

    [Fact]
    public void UnknownCommandIsAnErrorAndLeftoversAreWarnings()
    {
        string output = Run("bogus -x 1\nversion a b -x c d\n");
        Assert.Contains(">> error : Command \"bogus\" does not exist.\n", output);
        // Values belong to the parameter before them, up to the next -name.
        Assert.Contains(">> warning : unknown value \"a\"\nwarning : unknown value \"b\"\nwarning : unknown param \"-x\"\n1.0.0.12\n", output);
        Assert.DoesNotContain("\"c\"", output);
    }

    [Fact]
    public void QuotesKeepValuesWholeAndSemicolonsSeparateCommands()
    {
        // The arguments form "version ; SecurityProtocol -tls 1.1" and run before standard input.
        // A quoted "a b;c" is one value, and a ; outside quotes splits commands, with or without
        // spaces around it. \" inside quotes is a literal quote.
        string output = Run("help \"a b;c\" ; version;version\nhelp \"x\\\"y\"\n", "version", ";", "SecurityProtocol", "-tls", "1.1");
        // Results of argument commands print one after another with no prompt, and the first
        // prompt follows.
        Assert.StartsWith("1.0.0.12\n<SecurityProtocol><TLS>1.1</TLS></SecurityProtocol>\n\n>> ", output);
        // Commands split by ; on one input line share one prompt and print their results on
        // consecutive lines.
        Assert.Contains(">> error : Command \"a b;c\" does not exist.\n1.0.0.12\n1.0.0.12\n\n>> ", output);
        Assert.Contains(">> error : Command \"x\"y\" does not exist.\n", output);
    }
}
