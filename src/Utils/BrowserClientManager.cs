using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using CaltaTo.BLL;
using CaltaTo.Utils.Logger;
using Newtonsoft.Json.Linq;

namespace CaltaTo.Utils
{
    /// <summary>
    /// Drives the browser render process, a separate program whose windows are found by name. Each
    /// command goes to it as one JSON line over a named pipe, and one JSON line comes back.
    /// </summary>
    public static class BrowserClientManager
    {
        private static readonly object sync = new object();
        private static Process process;
        private static NamedPipeClientStream pipe;
        private static StreamReader reader;
        private static StreamWriter writer;

        /// <summary>
        /// The pipe the render process listens on (setting BrowserPipeName); a second client
        /// instance finds the running process through it.
        /// </summary>
        private static string PipeName
        {
            get { return ConfigHelper.GetAppConfig("BrowserPipeName"); }
        }

        /// <summary>
        /// Whether a render process answers, this instance's or one an earlier instance started.
        /// </summary>
        public static bool IsBrowserStarted()
        {
            lock (sync)
            {
                return Connect(200);
            }
        }

        /// <summary>
        /// Starts the render process and connects to it. An empty path takes the setting
        /// BrowserProcessPath, relative to the program's folder; a .dll is started with dotnet.
        /// </summary>
        public static void StartBrowserProcess(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                path = ConfigHelper.GetAppConfig("BrowserProcessPath");
            }
            path = Path.Combine(EnvironmentHelper.GetRootDir(), path);
            var info = new ProcessStartInfo { UseShellExecute = false, CreateNoWindow = true };
            if (path.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
            {
                info.FileName = "dotnet";
                info.ArgumentList.Add(path);
            }
            else
            {
                info.FileName = path;
            }
            info.ArgumentList.Add(PipeName);
            lock (sync)
            {
                process = Process.Start(info);
                LogHelper.Info("渲染进程启动：" + path + " 进程号：" + process.Id);
                if (!Connect(10000))
                {
                    LogHelper.Error("渲染进程连接失败：" + PipeName);
                }
            }
        }

        /// <summary>
        /// Ends the render process and with it all its windows.
        /// </summary>
        public static void KillProcess()
        {
            lock (sync)
            {
                if (process != null && !process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit();
                }
                else
                {
                    Send(new JObject { ["cmd"] = "exit" });
                }
                process = null;
                Disconnect();
            }
        }

        public static void CreateBrowserWindow(BrowserControlInfo info)
        {
            Send(new JObject
            {
                ["cmd"] = "create",
                ["name"] = info.Name,
                ["url"] = info.Url,
                ["width"] = info.Width,
                ["height"] = info.Height,
                ["parent"] = info.ParentHandle.ToInt64()
            });
        }

        public static bool IsBrowserWindowExist(string name)
        {
            JObject answer = Send(new JObject { ["cmd"] = "exists", ["name"] = name });
            return answer != null && (bool)answer["exists"];
        }

        public static void ChangeAdress(string name, string url)
        {
            Send(new JObject { ["cmd"] = "navigate", ["name"] = name, ["url"] = url });
        }

        /// <summary>
        /// Shows or hides a window; a shown window takes the focus only when activate is set.
        /// </summary>
        public static void ShowBrowser(string name, bool isShow, bool activate = false)
        {
            Send(new JObject { ["cmd"] = "show", ["name"] = name, ["show"] = isShow, ["activate"] = activate });
        }

        public static void CloseWindow(string name)
        {
            Send(new JObject { ["cmd"] = "close", ["name"] = name });
        }

        public static void ExecJavascript(string name, JavascriptInfo info)
        {
            Send(new JObject
            {
                ["cmd"] = "exec",
                ["name"] = name,
                ["method"] = info.MethodName,
                ["args"] = info.Arguments == null ? new JArray() : JArray.FromObject(info.Arguments)
            });
        }

        /// <summary>
        /// Runs a script as written (not a call built from a method name and arguments) in a window.
        /// </summary>
        public static void ExecuteScript(string name, string script)
        {
            Send(new JObject { ["cmd"] = "script", ["name"] = name, ["script"] = script });
        }

        /// <summary>
        /// Sizes a window, in pixels.
        /// </summary>
        public static void SetBrowserSize(string name, int width, int height)
        {
            Send(new JObject { ["cmd"] = "size", ["name"] = name, ["width"] = width, ["height"] = height });
        }

        /// <summary>
        /// Opens the developer tools of a window's page.
        /// </summary>
        public static void ShowDevTools(string name)
        {
            Send(new JObject { ["cmd"] = "devtools", ["name"] = name });
        }

        /// <summary>
        /// Sends one command and returns the answer, or null when no render process answers. A
        /// refused command is logged.
        /// </summary>
        private static JObject Send(JObject request)
        {
            lock (sync)
            {
                if (!Connect(200))
                {
                    LogHelper.Warn("渲染进程未启动，命令未发送：" + request.ToString(Newtonsoft.Json.Formatting.None));
                    return null;
                }
                try
                {
                    writer.WriteLine(request.ToString(Newtonsoft.Json.Formatting.None));
                    string line = reader.ReadLine();
                    if (line == null)
                    {
                        Disconnect();
                        return null;
                    }
                    JObject answer = JObject.Parse(line);
                    if (!(bool)answer["ok"])
                    {
                        LogHelper.Warn("渲染进程命令失败：" + (string)answer["error"]);
                    }
                    return answer;
                }
                catch (IOException ex)
                {
                    LogHelper.Warn("渲染进程通信异常：" + ex.Message);
                    Disconnect();
                    return null;
                }
            }
        }

        private static bool Connect(int timeout)
        {
            if (pipe != null && pipe.IsConnected)
            {
                return true;
            }
            Disconnect();
            var client = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut);
            try
            {
                client.Connect(timeout);
            }
            catch (TimeoutException)
            {
                client.Dispose();
                return false;
            }
            pipe = client;
            reader = new StreamReader(pipe);
            writer = new StreamWriter(pipe) { AutoFlush = true };
            return true;
        }

        private static void Disconnect()
        {
            pipe?.Dispose();
            pipe = null;
            reader = null;
            writer = null;
        }
    }
}
