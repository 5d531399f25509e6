// Stand-in for the updater (updater.exe) that CaltaTo starts from its folder, elevated, when the
// backend offers a newer client, with one argument: the role and the package's address joined by
// "[#]". It downloads and installs nothing: it records what it was asked to do, as a line in
// CaltaTo.updater.log in the temp folder, and prints it.
using System;
using System.IO;

namespace Updater
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string[] request = string.Join(" ", args).Split("[#]", 2);
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} role:{request[0]} update:{(request.Length > 1 ? request[1] : "")}";
            File.AppendAllText(Path.Combine(Path.GetTempPath(), "CaltaTo.updater.log"), line + Environment.NewLine);
            Console.WriteLine(line);
            return 0;
        }
    }
}
