// Stand-in for the browser render process that CaltaTo starts and drives by window name. It renders
// nothing: it keeps its named windows and their addresses and answers the commands
// BrowserClientManager sends, one JSON object a line, over the named pipe given as its first
// argument; showing, sizing, scripts and developer tools change nothing it keeps.
//   dotnet BrowserProcess.dll [pipe name]
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace BrowserProcess
{
    public static class Program
    {
        private class BrowserWindow
        {
            public string Url;
        }

        private static readonly Dictionary<string, BrowserWindow> windows = new Dictionary<string, BrowserWindow>();

        public static void Main(string[] args)
        {
            string pipeName = args.Length > 0 ? args[0] : "CaltaTo.BrowserProcess";
            while (true)
            {
                var pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut,
                    NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                pipe.WaitForConnection();
                Task.Run(() => Serve(pipe));
            }
        }

        private static void Serve(NamedPipeServerStream pipe)
        {
            using (pipe)
            using (var reader = new StreamReader(pipe))
            using (var writer = new StreamWriter(pipe) { AutoFlush = true })
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    JsonObject answer;
                    lock (windows)
                    {
                        answer = Handle(JsonNode.Parse(line).AsObject());
                    }
                    writer.WriteLine(answer.ToJsonString());
                    if ((string)answer["exit"] == "1")
                    {
                        Environment.Exit(0);
                    }
                }
            }
        }

        private static JsonObject Handle(JsonObject request)
        {
            string cmd = (string)request["cmd"];
            string name = (string)request["name"];
            if (cmd == "create")
            {
                windows[name] = new BrowserWindow { Url = (string)request["url"] };
                return Ok();
            }
            if (cmd == "exists")
            {
                var answer = Ok();
                answer["exists"] = windows.ContainsKey(name);
                return answer;
            }
            if (cmd == "close")
            {
                windows.Remove(name);
                return Ok();
            }
            if (cmd == "exit")
            {
                var answer = Ok();
                answer["exit"] = "1";
                return answer;
            }
            BrowserWindow window;
            if (!windows.TryGetValue(name, out window))
            {
                return new JsonObject { ["ok"] = false, ["error"] = "no window named " + name };
            }
            switch (cmd)
            {
                case "navigate":
                    window.Url = (string)request["url"];
                    return Ok();
                case "show":
                case "exec":
                case "script":
                case "size":
                case "devtools":
                    return Ok();
                case "get":
                    var answer = Ok();
                    answer["window"] = new JsonObject { ["url"] = window.Url };
                    return answer;
                default:
                    return new JsonObject { ["ok"] = false, ["error"] = "unknown command " + cmd };
            }
        }

        private static JsonObject Ok()
        {
            return new JsonObject { ["ok"] = true };
        }
    }
}
