using CaltaTo.Utils.Logger;
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace CaltaTo.Utils
{
    /// <summary>
    /// The client end of a named pipe that the launcher serves. Each message is one line of text
    /// (a PipeMessage as JSON) each way.
    /// </summary>
    public class PipeClent
    {
        private readonly NamedPipeClientStream pipe;
        private readonly ManualResetEventSlim connected = new ManualResetEventSlim(false);
        private readonly object writeLock = new object();
        private StreamWriter writer;

        /// <summary>
        /// How long SendMessage waits for the connection to the launcher.
        /// </summary>
        private static readonly TimeSpan ConnectWait = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Connects in the background (the launcher may not be serving yet, or at all) and then
        /// hands each line that arrives to onMessage, on the pipe's thread.
        /// </summary>
        public PipeClent(string pipeName, Action<string> onMessage)
        {
            pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            var thread = new Thread(() =>
            {
                pipe.Connect();
                writer = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true };
                connected.Set();
                var reader = new StreamReader(pipe, new UTF8Encoding(false));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    onMessage(line);
                }
                LogHelper.Info("管道已断开：" + pipeName);
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Sends one message line to the launcher; dropped (and logged) if the pipe isn't connected.
        /// </summary>
        public void SendMessage(string msg)
        {
            if (!connected.Wait(ConnectWait))
            {
                LogHelper.Warn("管道未连接，消息未发送：" + msg);
                return;
            }
            lock (writeLock)
            {
                writer.WriteLine(msg);
            }
        }
    }
}
