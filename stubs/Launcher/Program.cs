// Stand-in for the launcher program that starts CaltaTo: a console that serves the pipe
// "LauncherServerPipe", prints each PipeMessage that CaltaTo sends and sends the ones typed at it.
using System;
using System.Text.Json;

namespace Launcher
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var pipeName = args.Length > 0 ? args[0] : "LauncherServerPipe";
            var server = new LauncherServer(pipeName);
            server.Received += line => Console.WriteLine("<- " + line);
            server.Start();
            Console.WriteLine($"Serving pipe \"{pipeName}\". Type a PipeMessage as JSON, or as: Moudle Action [MsgData]. Ctrl+D ends.");
            string input;
            while ((input = Console.ReadLine()) != null)
            {
                if (input.Trim().Length == 0)
                {
                    continue;
                }
                var message = ToMessageLine(input.Trim());
                Console.WriteLine(server.Send(message) ? "-> " + message : "no client connected");
            }
        }

        /// <summary>
        /// A JSON line as typed, or "Moudle Action [MsgData]" made into a PipeMessage's JSON.
        /// </summary>
        private static string ToMessageLine(string input)
        {
            if (input.StartsWith("{"))
            {
                return input;
            }
            var parts = input.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            return JsonSerializer.Serialize(new
            {
                Moudle = parts[0],
                Action = parts.Length > 1 ? parts[1] : "",
                MsgData = parts.Length > 2 ? parts[2] : null
            });
        }
    }
}
