/*
 * Holds two output mechanisms. BufferedOutput collects values, per-format text, messages, warnings
 * and errors, and renders them only when disposed, to a given writer or to a file it opens itself;
 * it can frame sections with control characters. The Output classes write themselves on Flush to
 * every registered writer. CommandResponseOutput prints warnings and the response through its
 * ResponseFormat, while CommandErrorOutput and RuntimeErrorOutput print errors. In Parsing mode
 * each adds '<< label : value' header lines, an '<< end' marker and escaped line breaks, so every
 * entry fits on one line.
 */
using renlatra.Command;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace renlatra.IO
{
    class BufferedOutput : IDisposable
    {
        /// <summary>
        /// When Flags is set these control characters delimit the output: STX opens a section, ETX
        /// closes it and EOT ends the whole text.
        /// </summary>
        const char STX = (char)0x02;
        const char ETX = (char)0x03;
        const char EOT = (char)0x04;

        Dictionary<string, string> FormattedValues;
        Dictionary<string, string> Values;
        Dictionary<string, bool> OutputKeys;
        List<string> Messages;
        List<string> Errors;
        List<string> Warnings;
        /// <summary>
        /// This is the starting Flags value for buffers not copied from another. Because it is
        /// static, changing it affects every instance created later.
        /// </summary>
        public static bool FlagsDefault = false;

        public string OutputFilename { get; private set; }
        public TextWriter OutputStream { get; private set; }
        public bool DisposeStream { get; set; }
        public string Format { get; set; }
        public bool Flags { get; set; }

        List<BufferedOutput> AdditionalOutputs;

        /// <summary>
        /// Dispose writes nothing while this is true; a FormattedValues entry counts only when it
        /// matches the current Format.
        /// </summary>
        public bool Empty { get { return Values.Count == 0 && !FormattedValues.ContainsKey(Format.ToLower()) && Messages.Count == 0 && Warnings.Count == 0 && Errors.Count == 0; } }

        public BufferedOutput(TextWriter outStream, BufferedOutput copy = null)
        {
            this.Initialize(copy);
            this.OutputStream = outStream;
            this.OutputFilename = string.Empty;
        }

        public BufferedOutput(string filename, BufferedOutput copy = null)
        {
            this.Initialize(copy);
            this.OutputStream = null;
            this.OutputFilename = filename;
        }

        /// <summary>
        /// With a copy, the value dictionaries and message list are shared by reference, so writes
        /// through either buffer appear in both. Errors, warnings and additional outputs start
        /// empty for each instance.
        /// </summary>
        private void Initialize(BufferedOutput copy)
        {
            if (copy == null)
            {
                this.FormattedValues = new Dictionary<string, string>();
                this.Values = new Dictionary<string, string>();
                this.OutputKeys = new Dictionary<string, bool>();
                this.Messages = new List<string>();
                this.Format = "text";
                this.Flags = FlagsDefault;
            }
            else
            {
                this.FormattedValues = copy.FormattedValues;
                this.Values = copy.Values;
                this.OutputKeys = copy.OutputKeys;
                this.Messages = copy.Messages;
                this.Format = string.Copy(copy.Format);
                this.Flags = copy.Flags;
            }
            this.Errors = new List<string>();
            this.Warnings = new List<string>();
            this.AdditionalOutputs = new List<BufferedOutput>();
            this.DisposeStream = false;
        }

        /// <summary>
        /// Every added buffer is rendered and disposed when this one is disposed, before this
        /// buffer writes its own output.
        /// </summary>
        public void AddOutput(BufferedOutput output) {
            this.AdditionalOutputs.Add(output);
        }

        public void WriteFormat(string format, string value)
        {
            this.FormattedValues[format.ToLower()] = value;
        }

        public void OutputKey(string key)
        {
            this.OutputKeys[key.ToLower()] = true;
        }

        /// <summary>
        /// Keys are lower-cased here and in OutputKey, so 'Result' and 'result' refer to the same
        /// entry.
        /// </summary>
        public void Write(string key, string value)
        {
            this.Values[key.ToLower()] = value;
        }

        public void Write(string message)
        {
            this.Messages.Add(message);
        }

        public void WriteLine(string message)
        {
            this.Messages.Add(message + Environment.NewLine);
        }

        public void WriteLine()
        {
            this.Messages.Add(Environment.NewLine);
        }

        public void Error(string message)
        {
            this.Errors.Add(message);
        }

        public void Warning(string message)
        {
            this.Warnings.Add(message);
        }

        /// <summary>
        /// Builds the final text in a fixed order. If any error exists, only the errors are
        /// returned. Otherwise warnings come first, then messages, then either the selected values
        /// as text or csv or the stored text for the current format. Sections are separated by
        /// newlines and wrapped in STX/ETX when Flags is set.
        /// </summary>
        public string OutputText()
        {
            string format = this.Format.ToLower();
            bool written = false;
            string r, s, t;
            string output = string.Empty;

            if (this.Flags)
            {
                r = BufferedOutput.STX.ToString();
                s = BufferedOutput.ETX.ToString();
                t = BufferedOutput.EOT.ToString();
            }
            else
            {
                r = string.Empty;
                s = string.Empty;
                t = string.Empty;
            }

            // Only text, csv or a format with a WriteFormat entry is accepted; any other format
            // throws, and Dispose does not catch it.
            if (format != "text" && format != "csv" &&  !this.FormattedValues.ContainsKey(format))
            {
                throw new ArgumentException("invalid output value");
            }

            // Errors replace every other section, e.g. errors 'a' and 'b' with Flags off give
            // '#error     a', a newline, then '#error     b'.
            if (this.Errors.Count > 0)
            {
                bool first = true;
                foreach( string v in this.Errors )
                {
                    if (!first)
                    {
                        output += Environment.NewLine;
                    }
                    else
                    {
                        first = false;
                    }

                    output += "#error     " + r + v + s;
                }
                output += t;
                return output;
            }

            // Warnings are written alongside the later sections; written records that a section
            // already exists, so the next section starts on a new line.
            if (this.Warnings.Count > 0)
            {
                bool first = true;
                foreach (string v in this.Warnings)
                {
                    if (!first)
                    {
                        output += Environment.NewLine;
                    }
                    else
                    {
                        first = false;
                    }

                    output += "#warning   " + r + v + s;
                }
                written = true;
            }

            if (this.Messages.Count > 0 )
            {
                if (written)
                {
                    output += Environment.NewLine;
                }
                output += r;
                foreach (string v in this.Messages)
                {
                    output += v;
                }
                output += s;
                written = true;
            }

            // When no key was chosen through OutputKey, every stored value is selected. This fills
            // OutputKeys itself, so later calls keep the same selection.
            if (this.OutputKeys.Count == 0)
            {
                foreach (KeyValuePair<string,string> value in this.Values)
                {
                    OutputKeys[value.Key] = true;
                }
            }

            // For text or csv, the selected values win over a stored entry for that format. The
            // stored entry is used only for other formats, or when no values exist.
            if (this.OutputKeys.Count > 0 && (format == "text" || format == "csv"))
            {
                if (written)
                {
                    output += Environment.NewLine;
                }
                output += r;
                if( format == "text" )
                {
                    output += this.TextFormat();
                }else if( format == "csv" )
                {
                    output += this.CSVFormat();
                }
                output += s;
            }
            else if (this.FormattedValues.ContainsKey(format))
            {
                if (written)
                {
                    output += Environment.NewLine;
                }
                output += r;
                output += this.FormattedValues[format];
                output += s;
            }

            output += t;
            return output;
        }

        /// <summary>
        /// A single selected key prints just its value, while several print aligned 'key : value'
        /// lines. Every key chosen through OutputKey must also have been stored with Write, since
        /// its value is looked up directly.
        /// </summary>
        string TextFormat() {
            if (this.OutputKeys.Count == 1)
            {
                return this.Values[this.OutputKeys.First().Key];
            }
            else
            {
                int pad = 0;
                foreach( KeyValuePair<string,bool> key in this.OutputKeys )
                {
                    if( key.Key.Length > pad )
                    {
                        pad = key.Key.Length;
                    }
                }

                string output = string.Empty;
                bool first = true;
                foreach ( KeyValuePair<string,bool> key in this.OutputKeys )
                {
                    if (!first)
                    {
                        output += Environment.NewLine;
                    }
                    else
                    {
                        first = false;
                    }

                    output += key.Key.PadRight(pad) + " : " + this.Values[key.Key];
                }
                return output;
            }
        }

        /// <summary>
        /// Joins the selected values with commas in OutputKeys order, e.g. 'a' and 'b' give 'a,b'.
        /// </summary>
        string CSVFormat()
        {
            string output = string.Empty;
            foreach( KeyValuePair<string,bool> key in this.OutputKeys )
            {
                if( output.Length > 0 )
                {
                    output += ",";
                }
                output += this.Values[key.Key];
            }
            return output;
        }

        #region IDISPOSABLE
        /// <summary>
        /// Nothing is written while Empty is true, and only then is a file left unopened, so an
        /// empty buffer with just a filename creates no file.
        /// </summary>
        public void Dispose()
        {
            foreach( BufferedOutput additional in AdditionalOutputs )
            {
                additional.Dispose();
            }

            TextWriter finalOutput = this.OutputStream;

            if (!this.Empty)
            {
                if (finalOutput == null)
                {
                    if (this.OutputFilename != string.Empty)
                    {
                        finalOutput = new StreamWriter(this.OutputFilename);
                    }
                }

                if (finalOutput != null)
                {
                    finalOutput.Write(this.OutputText());
                }
            }
            

            // A writer opened here from OutputFilename is always closed; a writer that was given
            // is closed only when DisposeStream is set.
            if ((this.DisposeStream || this.OutputStream == null) && finalOutput != null)
            {
                finalOutput.Dispose();
            }
        }
        #endregion
    }

    /// <summary>
    /// Parsing switches subclasses to the line-based labelled layout, and Flush writes the same
    /// content to each writer in the order the writers were added.
    /// </summary>
    abstract class Output
    {public bool Parsing { get; set; }

        List<TextWriter> Writers = new List<TextWriter>();

        public Output() { }

        public Output(TextWriter writer)
        {
            this.Writers.Add(writer);
        }

        public void Flush()
        {
            foreach( TextWriter writer in this.Writers )
            {
                this.Write(writer);
            }
        }

        public void AddWriter(TextWriter writer)
        {
            this.Writers.Add(writer);
        }

        public abstract void Write(TextWriter writer);

        /// <summary>
        /// Backslashes are doubled before line breaks become the two characters '\' and 'n', so a
        /// literal backslash-n in the text cannot be confused with an escaped line break.
        /// </summary>
        protected string FixParsingLineBreaks(string text)
        {
            if (this.Parsing)
            {
                return text.Replace("\\", "\\\\").Replace( Environment.NewLine, "\\n" );
            }
            return text;
        }
    }

    abstract class CommandOutput : Output
    {
        public BaseCommand Command { get; private set; }
        /// <summary>
        /// HasResponse is true for responses and false for error outputs, as the subclasses below
        /// pass it.
        /// </summary>
        public bool HasResponse { get; private set; }

        protected CommandOutput(BaseCommand command, bool hasResponse)
        {
            this.Command = command;
            this.HasResponse = hasResponse;
        }

        protected CommandOutput(TextWriter writer, BaseCommand command, bool hasResponse) : base(writer)
        {
            this.Command = command;
            this.HasResponse = hasResponse;
        }
    }

    class CommandResponseOutput : CommandOutput
    {
        public Dictionary<string, string> Values { get; private set; }
        public Dictionary<string, string> FormatValues { get; private set; }
        public List<string> Warnings { get; private set; }
        /// <summary>
        /// Format is null until BaseCommand.FinalizeResponse assigns it, and Write calls through
        /// it, so it must be set before Flush.
        /// </summary>
        public ResponseFormat Format { get; set; }

        public CommandResponseOutput(BaseCommand command) : base(command, true)
        {
            this.Values = new Dictionary<string, string>();
            this.FormatValues = new Dictionary<string, string>();
            this.Warnings = new List<string>();
            this.Format = null;
        }

        public override void Write(TextWriter writer)
        {
            int pad = 0;
                    
            // The pad ends at 11, the length of '<< response', the longest label, so all labels
            // line up. Outside parsing mode it stays 0 and is unused.
            if (this.Parsing)
            {
                pad = 8;
                pad += 3;

                writer.Write(("<< command").PadRight(pad));
                writer.Write(" : ");
                writer.WriteLine(this.Command.CommandName);
                writer.Write(("<< status").PadRight(pad));
                writer.WriteLine(" : OK");
            }

            foreach( string warning in this.Warnings ) {
                if( this.Parsing )
                {
                    writer.Write(("<< warning").PadRight(pad));
                    writer.Write(" : ");
                    writer.WriteLine(FixParsingLineBreaks(warning));
                }
                else
                {
                    writer.Write("warning : ");
                    writer.WriteLine(warning);
                }
            }

            if( !this.Format.Empty(this) ) 
            {
                if (this.Parsing)
                {
                    writer.Write(("<< response").PadRight(pad));
                    writer.Write(" : ");
                }

                // In parsing mode the formatter writes into a memory buffer first, so its complete
                // text can have line breaks escaped before it reaches the writer. The bytes are
                // decoded as UTF-8, matching the encoding StreamWriter uses by default.
                if (this.Parsing)
                {
                    MemoryStream buffer = new MemoryStream();
                    StreamWriter tw = new StreamWriter(buffer);
                    this.Format.Write(tw, this);
                    tw.Flush();
                    string responseWritten = System.Text.Encoding.UTF8.GetString( buffer.ToArray(), 0, (int)buffer.Length);
                    tw.Dispose();
                    buffer.Dispose();
                    writer.Write(FixParsingLineBreaks(responseWritten));
                }
                else
                {
                    this.Format.Write(writer, this);
                }

                // Each response ends with a newline, so in parsing mode '<< end' starts on its own
                // line.
                writer.WriteLine();
            }


            if (this.Parsing)
            {
                writer.WriteLine("<< end");
            }
        }
    }

    class CommandErrorOutput : CommandOutput
    {
        public List<string> Errors { get; private set; }

        public CommandErrorOutput(BaseCommand command, string message)
            : base(command, false)
        {
            this.Errors = new List<string>();
            this.Errors.Add(message);
        }

        /// <summary>
        /// Uses the response layout with status ERROR and one '&lt;&lt; error' line per message,
        /// and involves no ResponseFormat.
        /// </summary>
        public override void Write(TextWriter writer)
        {
            if (this.Parsing)
            {
                writer.Write("<< command".PadRight(11));
                writer.Write(" : ");
                writer.WriteLine(this.Command.CommandName);
                writer.Write("<< status".PadRight(11));
                writer.WriteLine(" : ERROR");
            }

            foreach (string error in this.Errors)
            {
                if (this.Parsing)
                {
                    writer.Write("<< error".PadRight(11));
                    writer.Write(" : ");
                    writer.WriteLine(FixParsingLineBreaks(error));
                }
                else
                {
                    writer.Write("error : ");
                    writer.WriteLine(error);
                }
            }

            if (this.Parsing)
            {
                writer.WriteLine("<< end");
            }
        }
    }

    class RuntimeErrorOutput : Output
    {
        public List<string> Errors { get; private set; }

        public RuntimeErrorOutput(TextWriter writer, string message) : base(writer)
        {
            this.Errors = new List<string>();
            this.Errors.Add(message);
        }

        /// <summary>
        /// There is no command here, so the command line is left out and labels pad to 9, the
        /// length of '&lt;&lt; status'.
        /// </summary>
        public override void Write(TextWriter writer)
        {
            if (this.Parsing)
            {
                writer.Write("<< status".PadRight(9));
                writer.WriteLine(" : ERROR");
            }

            foreach (string error in this.Errors)
            {
                if (this.Parsing)
                {
                    writer.Write("<< error".PadRight(9));
                    writer.Write(" : ");
                    writer.WriteLine(FixParsingLineBreaks(error));
                }
                else
                {
                    writer.Write("error : ");
                    writer.WriteLine(error);
                }
            }

            if (this.Parsing)
            {
                writer.WriteLine("<< end");
            }
        }
    }
}
