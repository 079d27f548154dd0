/*
 * Writes an exception as its full type name, its message and its stack trace to the console, a
 * JPrintWriter or a JPrintStream, all through one formatter. Only the console version adds a line
 * terminator itself.
 */
using System;
using BrileRix.Framework.IO;

namespace BrileRix.Framework.Lang
{
    public sealed class ThrowableSupport
    {
        private ThrowableSupport() { }

        private static string getStackTrace(System.Exception exc) {
            String szStackTrace = exc.StackTrace;

            // An exception that was never thrown has no trace, so the current thread's stack at
            // this point is printed instead.
            if(szStackTrace == null || szStackTrace.Length == 0)
                szStackTrace = Environment.StackTrace;

            return exc.GetType().FullName + ": " + exc.Message + '\n' + szStackTrace;
        }

        public static void printStackTraceToConsole(System.Exception exc)
        {
            Console.WriteLine(getStackTrace(exc));
        }

        public static void printStackTraceToWriter(System.Exception exc, JPrintWriter writer)
        {
            writer.Write(getStackTrace(exc));
        }

        public static void printStackTraceToStream(System.Exception exc, JPrintStream str)
        {
            str.Print(getStackTrace(exc));
        }
    }
}
