using System.IO;

namespace Sefaz.Extensions
{
    public static class StringExtension
    {
        public static Stream ToStream(this string s)
        {
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            // Rewind so readers start at the first written byte; the writer is left open so the
            // stream stays usable.
            stream.Position = 0;
            return stream;
        }
    }
}
