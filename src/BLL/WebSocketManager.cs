using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CaltaTo.Utils;
using CaltaTo.Utils.Logger;

namespace CaltaTo.BLL
{
    /// <summary>
    /// The local WebSocket server the H5 pages call back on. The pages learn its port from their
    /// address; each text message is a SocketData that goes to the handler registered in ActionList
    /// under its module.
    /// </summary>
    public static class WebSocketManager
    {
        private const string AcceptGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

        private static TcpListener listener;

        /// <summary>
        /// Handlers by module, e.g. "StudentVote" → VoteViewModel.OnMessage.
        /// </summary>
        public static Dictionary<string, Action<SocketData>> ActionList { get; } = new Dictionary<string, Action<SocketData>>();

        /// <summary>
        /// The port the server listens on, chosen free at Start.
        /// </summary>
        public static int Port { get; private set; }

        /// <summary>
        /// Listens on the address of the setting WebSocketHost (127.0.0.1) at a free port.
        /// </summary>
        public static void Start()
        {
            listener = new TcpListener(IPAddress.Parse(ConfigHelper.GetAppConfig("WebSocketHost")), 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            LogHelper.Info("WebSocket服务启动 端口：" + Port);
            Task.Run(AcceptLoop);
        }

        private static async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Serve(client));
            }
        }

        private static async Task Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    if (!await Handshake(stream))
                    {
                        return;
                    }
                    using (WebSocket socket = WebSocket.CreateFromStream(stream, true, null, TimeSpan.FromSeconds(30)))
                    {
                        await Receive(socket);
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is WebSocketException)
                {
                    LogHelper.Warn("WebSocket连接异常：" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Reads the page's upgrade request and answers it; a request without a key gets 400.
        /// </summary>
        private static async Task<bool> Handshake(NetworkStream stream)
        {
            var request = new StringBuilder();
            var one = new byte[1];
            while (!request.ToString().EndsWith("\r\n\r\n"))
            {
                if (await stream.ReadAsync(one, 0, 1) == 0)
                {
                    return false;
                }
                request.Append((char)one[0]);
            }
            string key = null;
            foreach (string line in request.ToString().Split("\r\n"))
            {
                if (line.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))
                {
                    key = line.Substring("Sec-WebSocket-Key:".Length).Trim();
                }
            }
            string response;
            if (key == null)
            {
                response = "HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\n\r\n";
            }
            else
            {
                string accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + AcceptGuid)));
                response = "HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n";
            }
            byte[] bytes = Encoding.ASCII.GetBytes(response);
            await stream.WriteAsync(bytes, 0, bytes.Length);
            return key != null;
        }

        private static async Task Receive(WebSocket socket)
        {
            var buffer = new byte[8192];
            var message = new MemoryStream();
            while (socket.State == WebSocketState.Open)
            {
                WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                    return;
                }
                message.Write(buffer, 0, result.Count);
                if (!result.EndOfMessage)
                {
                    continue;
                }
                string error = Route(Encoding.UTF8.GetString(message.ToArray()));
                message.SetLength(0);
                if (error != null)
                {
                    byte[] answer = Encoding.UTF8.GetBytes(JsonConverter.Serialize(new { code = -1, msg = error }));
                    await socket.SendAsync(new ArraySegment<byte>(answer), WebSocketMessageType.Text, true, CancellationToken.None);
                }
            }
        }

        /// <summary>
        /// Hands a message to the handler of its module. Returns why it was refused, or null.
        /// </summary>
        private static string Route(string text)
        {
            SocketData data = JsonConverter.Deserialize<SocketData>(text);
            Action<SocketData> handler = null;
            if (data == null || data.module == null || !ActionList.TryGetValue(data.module, out handler))
            {
                LogHelper.Warn("未注册的WebSocket消息：" + text);
                return "unknown module: " + data?.module;
            }
            // Each handler dispatches on the action by reflection; an action naming the handler
            // itself would call it again and again.
            if (data.action == handler.Method.Name)
            {
                LogHelper.Warn("WebSocket消息不能调用分发方法本身：" + text);
                return "unknown action: " + data.action;
            }
            try
            {
                handler(data);
            }
            catch (Exception ex)
            {
                LogHelper.Error("WebSocket消息处理异常 信息：" + text + " 异常信息：" + ex);
            }
            return null;
        }
    }
}
