// Stand-in for the agent's log: writes each line to the console.
using System;
using Torritix.Client.Framework.Common;

namespace AgentHost
{
    public class ConsoleLog : ILog
    {
        public void Error(string format, params object[] args) => Write("ERROR", format, args);

        public void Info(string format, params object[] args) => Write("INFO", format, args);

        public void Trace(string format, params object[] args) => Write("TRACE", format, args);

        private static void Write(string level, string format, object[] args)
        {
            Console.WriteLine($"[{level}] " + (args.Length == 0 ? format : string.Format(format, args)));
        }
    }
}
