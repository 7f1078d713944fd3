using System;
using System.Threading;

namespace renlatra.IO
{
    /// <summary>
    /// Reads standard input on a background thread, so a read can give up after a timeout.
    /// </summary>
    static class Reader
    {
        private static readonly AutoResetEvent ReadRequest = new AutoResetEvent(false);
        private static readonly AutoResetEvent LineRead = new AutoResetEvent(false);
        private static Thread ReadThread;
        private static System.IO.TextReader In;
        private static string Line;
        private static bool Ended;

        /// <summary>
        /// Returns the next line of input. Throws TimeoutException when none comes within timeout
        /// milliseconds (-1 waits forever), and also once the input has ended, since no line will
        /// come.
        /// </summary>
        public static string ReadLine(int timeout)
        {
            if (ReadThread == null)
            {
                // Kept from the start: setting Console.OutputEncoding on Mono replaces Console.In
                // and drops what the old reader had buffered.
                In = Console.In;
                ReadThread = new Thread(ReadLoop);
                ReadThread.IsBackground = true;
                ReadThread.Start();
            }

            if (Ended)
                throw new TimeoutException("end of input");

            ReadRequest.Set();
            if (!LineRead.WaitOne(timeout))
                throw new TimeoutException();

            if (Line == null)
            {
                Ended = true;
                throw new TimeoutException("end of input");
            }
            return Line;
        }

        private static void ReadLoop()
        {
            do
            {
                ReadRequest.WaitOne();
                Line = In.ReadLine();
                LineRead.Set();
            }
            while (Line != null);
        }
    }
}
