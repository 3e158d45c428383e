using System;
using System.Threading.Tasks;
using System.Threading;
using System.Net.WebSockets;
using System.Linq;
using BelvaTec;

namespace WSConn
{
    public class WSConnection : BelvaTecBase
    {
        protected string connectionstring;
        private ClientWebSocket WSClient;
        protected CancellationTokenSource cts;
        protected bool wsstate = true;
        protected Task listener = Task.CompletedTask;
        protected SemaphoreSlim sSending = new SemaphoreSlim(1, 1);
        public WSConnection() : base() { }
        public WSConnection(String connectionString) : base()
        {
            connectionstring = connectionString;
        }
        public WSConnection(ClientWebSocket client) : base()
        {
            WSClient = client;
            if (_isconnected)
                listener = Listen();
        }
        /// <summary>
        /// Connection String
        /// </summary>
        public override string ConnectionString
        {
            get => connectionstring;
        }
        /// <summary>
        /// Connection Status
        /// </summary>
        public override bool IsConnected
        {
            get
            {
                if (wsstate != _isconnected) NotifyChange("IsConnected");
                return wsstate;
            }
        }

        /// <summary>
        /// Connect to Webservice
        /// </summary>
        /// <param name="connectionstring">web socket url</param>
        /// <param name="token">cancellation token</param>
        public override async Task<bool> Connect(String connectionstring, CancellationToken token)
        {
            Uri uri;
            try { uri = new Uri(connectionstring); }
            catch { throw new ArgumentException("connectionstring"); }
            await Disconnect(token);
            this.connectionstring = uri.AbsoluteUri;
            ClientWebSocket client = new ClientWebSocket();
            try
            {
                await client.ConnectAsync(uri, token);
                if (client.State == WebSocketState.Open)
                {
                    WSClient = client;
                    listener = Listen();
                }
                else
                    client.Dispose();
            }
            catch { client.Dispose(); }
            return IsConnected;
        }
        /// <summary>
        /// Disconnect web socket
        /// </summary>
        /// <param name="token">cancellation token</param>
        public override async Task<bool> Disconnect(CancellationToken token)
        {
            try { cts?.Cancel(); }
            catch (ObjectDisposedException) { }
            try { WSClient?.Dispose(); } catch { }
            WSClient = null;
            if (listener.Status >= TaskStatus.Running)
            {
                try { await Task.WhenAny(listener, Task.Delay(-1, token)); }
                catch { }
            }
            return !IsConnected;
        }

        public override async Task<bool> Send(byte[] message, CancellationToken token)
        {
            if (!IsConnected || message == null || message.Length == 0)
                return false;
            try
            {
                await sSending.WaitAsync(token);
                try
                {
                    await WSClient.SendAsync(new ArraySegment<byte>(message), WebSocketMessageType.Text, true, token);
                    return true;
                }
                finally { sSending.Release(); }
            }
            catch { }
            return false;
        }

        protected virtual bool _isconnected =>
             (wsstate = (WSClient?.State == WebSocketState.Open));

        protected async Task Listen()
        {
            byte[] buffer = new byte[102400];
            int offset = 0;
            using (cts = new CancellationTokenSource())
            {
                while (IsConnected && !cts.IsCancellationRequested)
                {
                    try
                    {
                        var result = await WSClient.ReceiveAsync(new ArraySegment<byte>(buffer, offset, buffer.Length - offset), cts.Token);
                        if (result.EndOfMessage)
                        {
                            ReportNewFrame(DateTime.Now, buffer.Take(result.Count + offset).ToArray());
                            offset = 0;
                        }
                        else
                            offset += result.Count;
                        if (offset == buffer.Length) offset = 0;
                    }
                    catch { offset = 0; }
                }
            }
            cts = null;
        }
    }
}
