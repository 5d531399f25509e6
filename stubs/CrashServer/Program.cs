// Stand-in for the crash-report server (CrashServer.exe) that CaltaTo starts from its folder,
// elevated and hidden, at start-up unless one runs already. It collects and sends no crash
// reports: it records that it was started and with what arguments, as a line in
// CaltaTo.CrashServer.log in the temp folder, prints it, and then stays running, as the resident
// server does, until it is ended; while it runs, CaltaTo's start-up finds it and starts no other.
using System;
using System.IO;
using System.Threading;

namespace CrashServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} started, arguments: {string.Join(" ", args)}";
            File.AppendAllText(Path.Combine(Path.GetTempPath(), "CaltaTo.CrashServer.log"), line + Environment.NewLine);
            Console.WriteLine(line);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
