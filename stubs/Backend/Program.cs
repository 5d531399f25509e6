// Stand-in for the classroom backend server: starts BackendServer on the port of src/App.config's
// ServerAdress (or the port given as the first argument) until Ctrl+C, seeded from
// stubs/Backend/seed.json (the session and the room that the login reads).
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace Backend
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : ConfiguredPort(Path.Combine("src", "App.config"));
            var server = new BackendServer();
            server.Start(port);
            string seed = Path.Combine("stubs", "Backend", "seed.json");
            if (File.Exists(seed)) server.SeedFile(seed);
            Console.WriteLine($"Backend stand-in listening on http://127.0.0.1:{port}/ (Ctrl+C stops it)");
            using (var stop = new ManualResetEventSlim())
            {
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.Wait();
            }
            server.Stop();
        }

        /// <summary>The port of ServerAdress in the App.config at path; 5080 without one.</summary>
        private static int ConfiguredPort(string path)
        {
            if (!File.Exists(path)) return 5080;
            var adress = XDocument.Load(path).Descendants("add")
                .FirstOrDefault(a => (string)a.Attribute("key") == "ServerAdress")?.Attribute("value")?.Value;
            return adress != null ? new Uri(adress).Port : 5080;
        }
    }
}
