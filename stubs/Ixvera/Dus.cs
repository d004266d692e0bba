// Stands in for the controller's diagnostics library (Ixvera.Proglibs.Dus): one line to standard
// output per call. Fatal and a failed Assert write and return, as the callers expect.
using System;
using System.Runtime.CompilerServices;

namespace Ixvera.Proglibs.Dus
{
    public static class Dus
    {
        public enum SDSCat
        {
            RIP_RR_INTERNAL,
            NETWORK_ERROR
        }

        public static void Trace1(string message) => Write("TRACE1", message);

        /// <summary>Without text, the calling member's name is written.</summary>
        public static void Trace2([CallerMemberName] string message = "") => Write("TRACE2", message);

        public static void Fatal(string message) => Write("FATAL", message);

        public static void Fatal(string message, SDSCat category) => Write("FATAL " + category, message);

        public static void Assert(bool condition, string message = "assertion failed")
        {
            if (!condition)
            {
                Write("ASSERT", message);
            }
        }

        public static void SDSMessage(string message) => Write("SDS", message);

        private static void Write(string kind, string message)
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {kind} {message}");
        }
    }
}
