// Stand-in for the host's SDK (PelteTor.Logger): the host's log, here one line on the console.
using System;

namespace PelteTor.Logger
{
    public static class Log
    {
        public static void Info(string text) => Write("INFO", text);

        public static void Error(string text) => Write("ERROR", text);

        public static void Error(Exception ex) => Write("ERROR", ex.ToString());

        private static void Write(string level, string text) => Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level} {text}");
    }
}
