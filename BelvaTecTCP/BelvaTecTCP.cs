/*
 * Implements a TCP transport by keeping one current TcpClient, either connected from a "host:port"
 * string or handed in already accepted. Once a client is current, Listen starts a chain of
 * asynchronous reads into one shared buffer and passes each chunk to ReportReceivedData. The chain
 * stops when that client is no longer current. IsConnected re-reads the socket state on every
 * access and calls NotifyChange when it differs from the last stored value. Disconnect tears the
 * client down and clears it, which also ends the read chain.
 */
using BelvaTec;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Net.Security;

namespace BelvaTec
{
    public class BelvaTecTCP : BelvaTecBase
    {
        #region Member Variables
        protected string connectionstring = null;
        /// <summary>
        /// Starts true, so the first IsConnected read without a connected client raises a change
        /// notification.
        /// </summary>
        protected bool tcpstate = true;
        /// <summary>
        /// Shared by every read; only one read is pending at a time, so chunks do not overlap.
        /// </summary>
        protected byte[] buffer = new byte[100 * 1024];
        #endregion

        #region Constructor
        public BelvaTecTCP()
        {
        }

        public BelvaTecTCP(string connectionString)
        {
            this.connectionstring = connectionString;
        }

        /// <summary>
        /// For passive tcp instances
        /// </summary>
        /// <param name="client"></param>
        public BelvaTecTCP(TcpClient client)
        {
            // The client is made current before Listen, because Listen checks IsConnected against
            // TcpClient, not against its argument.
            Listen(TcpClient = client);
        }
        #endregion

        #region Member Properties
        /// <summary>
        /// TCP Interface
        /// </summary>
        public TcpClient TcpClient { get; protected set; } = null;
        #endregion

        #region Overridden Members
        override public string ConnectionString
        {
            get
            {
                if (IsConnected)
                {
                    if (TcpClient.Client.RemoteEndPoint is IPEndPoint host)
                    {
                        connectionstring = $"{host.Address?.ToString()}:{host.Port.ToString()}";
                    }
                }

                return connectionstring;
            }
        }

        /// <summary>
        /// Connected property
        /// </summary>
        override public bool IsConnected
        {
            get
            {
                // tcpstate is read first, and then _isconnected overwrites it with the live state,
                // so this compares the old and new values.
                if (tcpstate != _isconnected) NotifyChange(nameof(IsConnected));
                return tcpstate;
            }
        }

        override public async Task<bool> Connect(string connectionstring, CancellationToken token)
        {
            // The host part is greedy, so "::1:80" gives host "::1" and port "80".
            Match match = Regex.Match(connectionstring, @"(?<host>.+):(?<port>\d+)");
            if (!match.Success) throw new ArgumentException(nameof(connectionstring));

            // The old client is released first, which also makes its read chain stop re-arming.
            await Disconnect(token);

            this.connectionstring = match.Value;

            var client = new TcpClient();
            var task = client.ConnectAsync(match.Groups["host"].Value, int.Parse(match.Groups["port"].Value));

            // Task.Delay(-1, token) ends only on cancellation. If cancellation wins, or the
            // connect ends without a connection, the new client is disposed.
            if (task == await Task.WhenAny(task, Task.Delay(-1, token)) && client.Connected)
            {
                Listen(TcpClient = client);
            }
            else
            {
                client.Dispose();
            }

            return IsConnected;
        }

        override public Task<bool> Disconnect(CancellationToken token)
        {
            // Each teardown step has its own try block, so a throwing step does not skip the later
            // ones.
            try
            {
                TcpClient?.GetStream()?.Close();
            }catch(Exception)
            {
            }

            try
            {
                TcpClient?.Close();
            }
            catch (Exception)
            {
            }

            try
            {
                TcpClient?.Dispose();
            }
            catch (Exception)
            {
            }

            TcpClient = null;

            // With TcpClient null, IsConnected is false, so this returns true.
            return Task.FromResult(!IsConnected);
        }


        override async public Task<bool> Send(byte[] message, CancellationToken token)
        {
            // Returns false for a null or empty message; errors from WriteAsync propagate to the
            // caller.
            if (IsConnected && message?.Length > 0)
            {
                await TcpClient.GetStream().WriteAsync(message, 0, message.Length, token);
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region Protected Members
        protected virtual bool _isconnected
        {
            get
            {
                return (tcpstate = (TcpClient?.Connected == true));
            }
        }

        protected void Listen(TcpClient client)
        {
            try
            {
                if (IsConnected)
                {
                    client.GetStream().BeginRead(buffer, 0, buffer.Length, new AsyncCallback(state => {
                        try
                        {
                            TcpClient tcp = state.AsyncState as TcpClient;
                            var count = tcp.GetStream().EndRead(state);
                            ReportReceivedData(buffer.Take(count).ToArray());

                            // Re-arms only while this client is still current, so a replaced or
                            // disconnected client ends its loop. The end of the stream (0 bytes)
                            // means the peer has closed: the current client is released, so that
                            // IsConnected turns false.
                            if (tcp == TcpClient) { if (count > 0) Listen(tcp); else Disconnect(); }
                        }
                        catch (Exception) { }

                        return;
                    }), client);
                }
            }
            catch (Exception) { }
        }
        #endregion
    }

}
