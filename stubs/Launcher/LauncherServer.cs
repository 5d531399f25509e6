// Stand-in for the launcher program that starts CaltaTo: the server end of its named pipe.
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace Launcher
{
    /// <summary>
    /// Serves the named pipe to one client at a time, a message being one line of JSON each way.
    /// When a client leaves, it waits for the next one.
    /// </summary>
    public class LauncherServer
    {
        private readonly string pipeName;
        private readonly object writeLock = new object();
        private StreamWriter writer;

        /// <summary>
        /// Raised with each line that the client sends, on the pipe's thread.
        /// </summary>
        public event Action<string> Received;

        public LauncherServer(string pipeName)
        {
            this.pipeName = pipeName;
        }

        public void Start()
        {
            var thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// Sends one line to the connected client; false if none is connected.
        /// </summary>
        public bool Send(string line)
        {
            lock (writeLock)
            {
                if (writer == null)
                {
                    return false;
                }
                writer.WriteLine(line);
                return true;
            }
        }

        private void Serve()
        {
            while (true)
            {
                using (var pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                {
                    pipe.WaitForConnection();
                    lock (writeLock)
                    {
                        writer = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true };
                    }
                    var reader = new StreamReader(pipe, new UTF8Encoding(false));
                    string line;
                    try
                    {
                        while ((line = reader.ReadLine()) != null)
                        {
                            Received?.Invoke(line);
                        }
                    }
                    catch (IOException)
                    {
                        // The client went away in the middle of a line.
                    }
                    lock (writeLock)
                    {
                        writer = null;
                    }
                }
            }
        }
    }
}
