using System.IO;

namespace renlatra.IO
{
    /// <summary>
    /// Writes a command's response in one layout; Empty tells whether there is anything to write.
    /// </summary>
    abstract class ResponseFormat
    {
        public abstract void Write(TextWriter writer, CommandResponseOutput response);

        public abstract bool Empty(CommandResponseOutput response);
    }
}
