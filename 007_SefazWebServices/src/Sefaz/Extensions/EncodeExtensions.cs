/*
 * Conversion helpers for payloads: Base64 decoding, GZip decompression to bytes or text, and hex
 * encoding of a string's bytes.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace Sefaz.Extensions
{
    public static class EncodeExtensions
    {
        public static byte[] DecodeBase64(this string value)
        {
            // Throws FormatException when the input is not valid Base64.
            return Convert.FromBase64String(value);
        }

        public static byte[] DecompressGZip(this byte[] value)
        {
            // Reads in 4096-byte chunks until Read returns 0, so data of any length is collected;
            // data that is not GZip throws InvalidDataException.
            using (GZipStream stream = new GZipStream(new MemoryStream(value), CompressionMode.Decompress))
            {
                const int size = 4096;
                byte[] buffer = new byte[size];
                using (MemoryStream memory = new MemoryStream())
                {
                    int count = 0;
                    do
                    {
                        count = stream.Read(buffer, 0, size);
                        if (count > 0)
                        {
                            memory.Write(buffer, 0, count);
                        }
                    }
                    while (count > 0);
                    return memory.ToArray();
                }
            }
        }

        public static string DecompressGZipToString(this byte[] value)
        {
            // UTF-8 is the default text encoding; the other overload accepts any Encoding.
            return DecompressGZipToString(value, Encoding.UTF8);
        }

        public static string DecompressGZipToString(this byte[] value, Encoding encode)
        {
            byte[] decompressed = DecompressGZip(value);
            return encode.GetString(decompressed);
        }

        public static string EncodeToHex(this string value)
        {
            // ASCII gives one byte per character; characters outside ASCII become '?' and are
            // encoded as "3f".
            return EncodeToHex(value, Encoding.ASCII);
        }

        public static string EncodeToHex(this string value, Encoding encoding)
        {
            string encoded = string.Empty;
            if (value != null)
            {
                foreach (byte c in encoding.GetBytes(value))
                {
                    // Lowercase hex, two digits a byte: byte 65 gives "41" and byte 10 gives
                    // "0a". A null value returns an empty string.
                    encoded += c.ToString("x2");
                }
            }
            return encoded;
        }
    }
}
