using System;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace BelvaTec
{
    public class BelvaTecTCP : BelvaTecBase
    {
        protected string connectionstring;

        public BelvaTecTCP() { }
        public BelvaTecTCP(string connectionString) { connectionstring = connectionString; }
        public BelvaTecTCP(TcpClient client) => Listen(TcpClient = client);

        public TcpClient TcpClient { get; protected set; }
        public override string ConnectionString
        {
            get
            {
                System.Net.IPEndPoint endpoint;
                if (IsConnected && (endpoint = TcpClient.Client.RemoteEndPoint as System.Net.IPEndPoint) != null)
                    connectionstring = endpoint.Address?.ToString() + ":" + endpoint.Port.ToString();

                return connectionstring;
            }
        }
        protected bool tcpstate = true;
        public override bool IsConnected { get { if (tcpstate != _isconnected) NotifyChange(nameof(IsConnected)); return tcpstate; } }

        public override async Task<bool> Connect(string connectionstring, CancellationToken token)
        {
            var match = Regex.Match(connectionstring, @"(?<host>.+):(?<port>\d+)");
            if (!match.Success) throw new ArgumentException(nameof(connectionstring));

            await Disconnect(token);

            this.connectionstring = match.Value;
            var client = new TcpClient();
            var connecting = client.ConnectAsync(match.Groups["host"].Value, int.Parse(match.Groups["port"].Value));
            if (connecting == await Task.WhenAny(connecting, Task.Delay(-1, token)) && client.Connected)
                Listen(TcpClient = client); else client.Dispose();

            return IsConnected;
        }
        public override Task<bool> Disconnect(CancellationToken token)
        {
            try { TcpClient?.GetStream()?.Close(); } catch { }
            try { TcpClient?.Close(); } catch { }
            try { TcpClient?.Dispose(); } catch { }
            TcpClient = null;
            return Task.FromResult(!IsConnected);
        }
        public override async Task<bool> Send(byte[] message, CancellationToken token)
        {
            if (!IsConnected || message == null || message.Length == 0)
                return false;

            await TcpClient.GetStream().WriteAsync(message, 0, message.Length, token);
            return true;
        }

        protected virtual bool _isconnected => tcpstate = TcpClient?.Connected == true;

        protected byte[] buffer = new byte[1024 * 100];

        protected void Listen(TcpClient client)
        {
            try
            {
                if (IsConnected)
                    client
                        .GetStream()
                        .BeginRead(buffer, 0, buffer.Length, state =>
                        {
                            try
                            {
                                var r_dev = state.AsyncState as TcpClient;
                                var count = r_dev.GetStream().EndRead(state);
                                ReportReceivedData(buffer.Take(count).ToArray());
                                if (r_dev == TcpClient)
                                    Listen(r_dev);
                            }
                            catch { }
                        }, client);
            }
            catch { }
        }
    }
}
