// Stand-in for the log upload tool (UploadLogNew.exe) that CaltaTo starts from its folder for
// "upload logs" and when the class is dismissed. It takes the program's arguments, space-separated
// key:value pairs (tearcherId, userId, token, isProduction, sdkAppId, isFromLauncher), and posts
// each file of today's log folder to the backend's log/upload route, one request a file: the
// arguments, the file's path in the folder (fileName) and its text (content). The log folder is the
// program's: {LogFilePath}/yyyyMMdd, LogFilePath being the LogFilePathConfig value of
// Documents/CaltaTo/LiveConfig.ini, or Documents/CaltaTo. The backend is the program's setting:
// ServerAdress (isProduction:True) or TestServerAdress of CaltaTo.dll.config beside this tool, or
// the CALTATO_SERVER_ADRESS environment variable where it is set.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;

namespace UploadLog
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var values = args.Select(a => a.Split(':', 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]);
            string folder = Path.Combine(LogFilePath(), DateTime.Now.ToString("yyyyMMdd"));
            if (!Directory.Exists(folder))
            {
                Console.WriteLine("No log folder " + folder);
                return 1;
            }
            string server = Server(values.TryGetValue("isProduction", out string production) && production == "True");
            using (var client = new HttpClient())
            {
                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    var body = new Dictionary<string, string>(values)
                    {
                        ["fileName"] = Path.GetRelativePath(folder, file),
                        ["content"] = Read(file)
                    };
                    var content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
                    using (var response = client.PostAsync(server.TrimEnd('/') + "/log/upload", content).Result)
                    {
                        Console.WriteLine($"{file}: {(int)response.StatusCode}");
                        if (!response.IsSuccessStatusCode) return 1;
                    }
                }
            }
            return 0;
        }

        /// <summary>The file's text, read while the program may still be writing to it.</summary>
        private static string Read(string file)
        {
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        private static string LogFilePath()
        {
            string documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify);
            string ini = Path.Combine(documents, "CaltaTo", "LiveConfig.ini");
            string section = null;
            foreach (string line in File.Exists(ini) ? File.ReadAllLines(ini, Encoding.UTF8) : new string[0])
            {
                string text = line.Trim();
                if (text.StartsWith("[")) section = text;
                else if (section == "[LogFilePathConfig]" && text.StartsWith("LogFilePath=") && text.Length > "LogFilePath=".Length)
                    return text.Substring("LogFilePath=".Length).Trim();
            }
            return Path.Combine(documents, "CaltaTo");
        }

        private static string Server(bool production)
        {
            string adress = Environment.GetEnvironmentVariable("CALTATO_SERVER_ADRESS");
            if (!string.IsNullOrEmpty(adress)) return adress;
            string key = production ? "ServerAdress" : "TestServerAdress";
            return XDocument.Load(Path.Combine(AppContext.BaseDirectory, "CaltaTo.dll.config")).Descendants("add")
                .First(a => (string)a.Attribute("key") == key).Attribute("value").Value;
        }
    }
}
