/*
 * Tests for the connection classes BelvaTecTCP, BelvaTecCOM and WSConnection against local peers:
 * loopback TCP listeners, socat pseudo-terminals and a small echo WebSocket server. ConnectedPair
 * gives a connected BelvaTecTCP together with the raw stream of its peer, so a test can write
 * bytes and watch how they come out as frames. Collect subscribes to an event before anything is
 * written, then drains what arrives on a dedicated thread. A frame that never comes therefore
 * yields a short list rather than a hang. The serial tests rely on socat being installed and
 * create links under /tmp, which they delete or wait for before use.
 */
using BelvaTec;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WSConn;
using Xunit;

namespace JalbeRen.Tests
{
    public class ConnectionTests
    {
        static byte[] Ascii(string text) => Encoding.ASCII.GetBytes(text);
        static string Text(byte[] data) => Encoding.ASCII.GetString(data);

        /// <summary>A peer on 127.0.0.1 and a BelvaTecTCP connected to it.</summary>
        static async Task<(BelvaTecTCP conn, NetworkStream peer)> ConnectedPair()
        {
            // Port 0 lets the system pick a free port, which is then read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var conn = new BelvaTecTCP();
            // The accept is started before Connect, so the incoming connection is taken as soon as
            // it arrives.
            var accept = listener.AcceptTcpClientAsync();
            Assert.True(await conn.Connect($"127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}", TimeSpan.FromSeconds(5)));
            var peer = (await accept).GetStream();
            // Stopping the listener ends further accepts; the socket already accepted stays open
            // as the peer.
            listener.Stop();
            return (conn, peer);
        }

        /// <summary>
        /// Subscribe receives the handler to attach, which keeps Collect independent of which event
        /// it listens to. Each arriving frame is stored as ASCII text.
        /// </summary>
        static async Task<List<string>> Collect(Action<Action<DateTime, byte[]>> subscribe, int count)
        {
            var items = new BlockingCollection<string>();
            subscribe((t, data) => items.Add(Text(data)));
            var result = new List<string>();
            // A thread of its own: on a pool thread the wait would hold back the writes it waits for.
            await Task.Factory.StartNew(() =>
            {
                // Stops after count items, or on the first 5-second wait with nothing new. The
                // list can then be shorter than count, and the assertion shows what did arrive.
                for (int i = 0; i < count && items.TryTake(out var item, 5000); i++) result.Add(item);
            }, TaskCreationOptions.LongRunning);
            return result;
        }

        [Fact]
        public async Task Tcp_SplitsFramesOnCrLf()
        {
            var (conn, peer) = await ConnectedPair();
            var frames = Collect(h => conn.Received += h, 2);
            // "ab\r\n" is complete after the first write, while "cd" must wait 100 ms for its CrLf
            // from the second write. Each frame keeps its CrLf.
            await peer.WriteAsync(Ascii("ab\r\ncd"), 0, 6);
            await Task.Delay(100);
            await peer.WriteAsync(Ascii("\r\n"), 0, 2);
            Assert.Equal(new[] { "ab\r\n", "cd\r\n" }, await frames);
            conn.Dispose();
        }

        [Fact]
        public async Task Tcp_CustomValidationReportsTrashBeforeAFrame()
        {
            var (conn, peer) = await ConnectedPair();
            // The validator tells the connection where a frame starts and how long it is. For
            // "xx<1>", start = 2 and count = 4 − 2 + 1 = 3, so the frame is "<1>" and the two
            // bytes before it are reported as Trash.
            conn.Validation = (List<byte> buffer, out int start, out int count) =>
            {
                start = buffer.IndexOf((byte)'<');
                count = buffer.IndexOf((byte)'>') - start + 1;
                // Returning false, when no '<' is present or '>' comes before it, means no frame
                // is taken yet.
                return start >= 0 && count > 0;
            };
            var trash = Collect(h => conn.Trash += h, 1);
            var frames = Collect(h => conn.Received += h, 1);
            await peer.WriteAsync(Ascii("xx<1>"), 0, 5);
            Assert.Equal(new[] { "xx" }, await trash);
            Assert.Equal(new[] { "<1>" }, await frames);
            conn.Dispose();
        }

        [Fact]
        public async Task Tcp_AskWaitsForTheFilteredAnswerOrTimesOut()
        {
            var (conn, peer) = await ConnectedPair();
            // The peer reads the question, then sends two frames. Only the one starting with 'R'
            // passes Ask's filter, so "X\r\n" is not the answer.
            var answering = Task.Run(async () =>
            {
                var buffer = new byte[100];
                var count = await peer.ReadAsync(buffer, 0, buffer.Length);
                Assert.Equal("Q\r\n", Encoding.ASCII.GetString(buffer, 0, count));
                await peer.WriteAsync(Ascii("X\r\nR\r\n"), 0, 6);
            });
            var answer = await conn.Ask(Ascii("Q\r\n"), data => data[0] == 'R', TimeSpan.FromSeconds(5));
            Assert.Equal("R\r\n", Text(answer));
            await answering;
            // No frame starting with 'Z' ever comes, so Ask must fail with TimeoutException after
            // 300 ms.
            await Assert.ThrowsAsync<TimeoutException>(() => conn.Ask(Ascii("Q\r\n"), data => data[0] == 'Z', TimeSpan.FromMilliseconds(300)));
            conn.Dispose();
        }

        [Fact]
        public async Task Tcp_ExclusiveAskDropsWhatTheDropFilterTakes()
        {
            var (conn, peer) = await ConnectedPair();
            var others = Collect(h => conn.Received += h, 1);
            var answering = Task.Run(async () =>
            {
                await peer.ReadAsync(new byte[100], 0, 100);
                await peer.WriteAsync(Ascii("D1\r\nN1\r\nR\r\n"), 0, 11);
            });
            // The answer filter takes "R\r\n" and the drop filter takes "D1\r\n". "N1\r\n" matches
            // neither.
            var answer = await conn.ExclusiveAsk(Ascii("Q\r\n"), data => data[0] == 'R', data => data[0] == 'D', TimeSpan.FromSeconds(5));
            Assert.Equal("R\r\n", Text(answer));
            // The first frame passed on to Received is "N1\r\n", so the dropped "D1\r\n" did not
            // reach it ahead of that.
            Assert.Equal(new[] { "N1\r\n" }, await others);
            await answering;
            conn.Dispose();
        }

        [Fact]
        public async Task Tcp_DisconnectNotifiesIsConnected()
        {
            var (conn, peer) = await ConnectedPair();
            var changes = new List<string>();
            ((INotifyPropertyChanged)conn).PropertyChanged += (s, e) => changes.Add(e.PropertyName);
            Assert.True(await conn.Disconnect(TimeSpan.FromSeconds(5)));
            Assert.False(conn.IsConnected);
            Assert.Contains(nameof(IKBConn.IsConnected), changes);
            // Once disconnected, Send reports failure by returning false.
            Assert.False(await conn.Send(Ascii("x")));
        }

        [Fact]
        public async Task Tcp_PeerClosingTheConnectionNotifiesIsConnected()
        {
            var (conn, peer) = await ConnectedPair();
            var changed = new TaskCompletionSource<bool>();
            ((INotifyPropertyChanged)conn).PropertyChanged += (s, e) => changed.TrySetResult(true);
            // Closing the peer's stream ends the connection from the far side. The read loop has
            // to notice this and raise a change within 5 seconds.
            peer.Close();
            Assert.Same(changed.Task, await Task.WhenAny(changed.Task, Task.Delay(5000)));
            Assert.False(conn.IsConnected);
        }

        [Fact]
        public async Task AskAndExclusiveAskFailWhenTheMessageIsNotSent()
        {
            // This connection was never connected, so nothing can be sent.
            var conn = new BelvaTecTCP();
            var ask = conn.Ask(Ascii("Q\r\n"));
            // Ask must end within 5 seconds, faulted with InvalidOperationException, rather than
            // wait for an answer.
            Assert.Same(ask, await Task.WhenAny(ask, Task.Delay(5000)));
            await Assert.ThrowsAsync<InvalidOperationException>(() => ask);
            await Assert.ThrowsAsync<InvalidOperationException>(() => conn.ExclusiveAsk(Ascii("Q\r\n"), null, null, TimeSpan.FromSeconds(2)));
        }

        [Fact]
        public async Task Tcp_RefusesABadConnectionString()
        {
            // The connection string has no port, and Connect rejects it with ArgumentException.
            await Assert.ThrowsAsync<ArgumentException>(() => new BelvaTecTCP().Connect("no port here"));
        }

        [Fact]
        public async Task Tcp_ListensOnAnAcceptedClient()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var client = new TcpClient();
            await client.ConnectAsync(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            // This constructor takes a client that is already connected, so the connection is open
            // without Connect and starts reading from it.
            var passive = new BelvaTecTCP(await listener.AcceptTcpClientAsync());
            listener.Stop();
            Assert.True(passive.IsConnected);
            var frames = Collect(h => passive.Received += h, 1);
            await client.GetStream().WriteAsync(Ascii("hello\r\n"), 0, 7);
            Assert.Equal(new[] { "hello\r\n" }, await frames);
            passive.Dispose();
        }

        /// <summary>
        /// Over a socat pty linked to a TCP port, whose far end the test plays; the runs preload the
        /// pty shim (stubs/ptyshim), as for a virtual serial port.
        /// </summary>
        [Fact]
        public async Task Com_ReceivesAndAsksOverASerialLine()
        {
            // socat links a pseudo-terminal at this path to a TCP connection to the listener. The
            // accepted stream is the serial line's far end, played by the test.
            var a = "/tmp/jalberen-test-tty";
            // Removing a stale link makes the wait below wait for the link that this socat
            // creates.
            File.Delete(a);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var accept = listener.AcceptTcpClientAsync();
            using (var socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={a} tcp:127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}") { UseShellExecute = false }))
            using (var far = (await accept).GetStream())
            {
                try
                {
                    // Waits up to 50 × 100 ms = 5 s for socat to create the link.
                    for (int i = 0; i < 50 && !File.Exists(a); i++) await Task.Delay(100);
                    var conn = new BelvaTecCOM();
                    // The connection string is the path followed by the line settings, separated
                    // by semicolons, and it is kept as given.
                    Assert.True(await conn.Connect($"{a};9600;None;8;One", TimeSpan.FromSeconds(5)));
                    Assert.Equal($"{a};9600;None;8;One", conn.ConnectionString);
                    var frames = Collect(h => conn.Received += h, 1);
                    await far.WriteAsync(Ascii("PING\r\n"), 0, 6);
                    Assert.Equal(new[] { "PING\r\n" }, await frames);
                    var answering = Task.Run(async () =>
                    {
                        var buffer = new byte[3];
                        // A single read may return fewer than 3 bytes, so reading goes on until
                        // all of "Q\r\n" is in.
                        for (int read = 0; read < 3;) read += await far.ReadAsync(buffer, read, 3 - read);
                        await far.WriteAsync(Ascii("A\r\n"), 0, 3);
                    });
                    // With a null filter, Ask takes the next frame as its answer.
                    Assert.Equal("A\r\n", Text(await conn.Ask(Ascii("Q\r\n"), null, TimeSpan.FromSeconds(5))));
                    await answering;
                    // The far end goes away: the read fails and the port is let go.
                    var changed = new TaskCompletionSource<bool>();
                    ((INotifyPropertyChanged)conn).PropertyChanged += (s, e) => changed.TrySetResult(true);
                    // Killing socat closes the pty's far end, which makes the serial read fail.
                    socat.Kill();
                    socat.WaitForExit();
                    Assert.Same(changed.Task, await Task.WhenAny(changed.Task, Task.Delay(5000)));
                    Assert.False(conn.IsConnected);
                    conn.Dispose();
                }
                finally
                {
                    if (!socat.HasExited) socat.Kill();
                    listener.Stop();
                }
            }
        }

        /// <summary>
        /// More silent serial ports are open than the pool has threads, each a socat pty pair as
        /// stubs/env.sh makes /dev/ttyUSB0; their reads must leave the pool to the Ask's timeout.
        /// </summary>
        [Fact]
        public async Task Com_AnAskTimesOutWhileMoreSilentPortsAreOpenThanThePoolHasThreads()
        {
            // Eight silent ports, meant to be more than the pool has threads under the test setup.
            var links = Enumerable.Range(0, 8).Select(i => $"/tmp/jalberen-silent-{i}").ToList();
            // Each socat joins two pseudo-terminals with nothing on the other side, so the linked
            // port never receives data.
            var socats = links.Select(a => Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={a} pty,raw,echo=0") { UseShellExecute = false })).ToList();
            var conns = new List<BelvaTecCOM>();
            try
            {
                // On a thread of its own, as the search probes each port, so that no work waits in
                // the local queue of a pool thread that the test then holds.
                var ask = Task.Factory.StartNew(() =>
                {
                    foreach (var a in links)
                    {
                        // Blocking waits are acceptable here because this code runs on a dedicated
                        // long-running thread, not a pool thread.
                        for (int i = 0; i < 50 && !File.Exists(a); i++) Thread.Sleep(100);
                        conns.Add(new BelvaTecCOM());
                        Assert.True(conns.Last().Connect($"{a};9600;None;8;One", TimeSpan.FromSeconds(5)).Result);
                    }
                    // Unwrap turns the returned Ask task into the outer task, so ask completes
                    // only when the Ask does.
                    return conns[0].Ask(Ascii("Q\r\n"), null, TimeSpan.FromSeconds(1));
                }, TaskCreationOptions.LongRunning).Unwrap();
                // A wait that needs no pool thread, which the fault leaves none of.
                Assert.True(SpinWait.SpinUntil(() => ask.IsCompleted, 15000));
                // Nothing answers on the silent port, so the 1-second Ask must end in
                // TimeoutException.
                await Assert.ThrowsAsync<TimeoutException>(() => ask);
            }
            finally
            {
                // Disposing each connection closes its port before socat is killed and the links
                // are deleted.
                foreach (var conn in conns) conn.Dispose();
                foreach (var socat in socats) { socat.Kill(); socat.WaitForExit(); }
                foreach (var a in links) File.Delete(a);
            }
        }

        /// <summary>
        /// A serial port whose far end keeps writing is let go while sockets are opened, one of
        /// which may get the port's descriptor number: each socket must get its own bytes.
        /// </summary>
        [Fact]
        public async Task Com_DisconnectLeavesTheDataOfLaterSocketsAlone()
        {
            var a = "/tmp/jalberen-chatty-tty";
            File.Delete(a);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // socat's far end writes a line every 10 ms, so data is still arriving while the port
            // is being released.
            using (var socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={a} \"system:while echo x; do sleep 0.01; done\"") { UseShellExecute = false }))
            {
                try
                {
                    for (int i = 0; i < 50 && !File.Exists(a); i++) await Task.Delay(100);
                    var conn = new BelvaTecCOM();
                    // Twenty rounds of connect and disconnect give the descriptor reuse many
                    // chances to happen.
                    for (int round = 0; round < 20; round++)
                    {
                        Assert.True(await conn.Connect($"{a};9600;None;8;One", TimeSpan.FromSeconds(5)));
                        await Task.Delay(50);
                        // Disconnect runs on another task, so sockets are opened while the port is
                        // being closed.
                        var disconnect = Task.Run(() => conn.Disconnect(TimeSpan.FromSeconds(5)));
                        // At least five sockets are opened per round, and more until Disconnect
                        // has finished.
                        for (int i = 0; i < 5 || !disconnect.IsCompleted; i++)
                            using (var client = new TcpClient())
                            {
                                var accept = listener.AcceptTcpClientAsync();
                                await client.ConnectAsync(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                                using (var server = await accept)
                                {
                                    // The text is unique per round and socket, so a byte from the
                                    // serial port, or from another socket, would make the
                                    // comparison fail.
                                    var sent = Ascii($"socket {round}.{i}\r\n");
                                    await server.GetStream().WriteAsync(sent, 0, sent.Length);
                                    var got = new byte[sent.Length];
                                    var read = client.GetStream().ReadAsync(got, 0, got.Length);
                                    // The read must finish within 2 seconds; otherwise the data is
                                    // taken to have gone elsewhere.
                                    Assert.Same(read, await Task.WhenAny(read, Task.Delay(2000)));
                                    Assert.Equal(Text(sent), Text(got.Take(read.Result).ToArray()));
                                }
                            }
                        // Disconnect must report success in each round despite the concurrent
                        // sockets.
                        Assert.True(await disconnect);
                    }
                }
                finally
                {
                    socat.Kill();
                    socat.WaitForExit();
                    File.Delete(a);
                    listener.Stop();
                }
            }
        }

        [Fact]
        public async Task WebSocket_CarriesTextBothWaysAndDisconnects()
        {
            // Each echo server serves a single client, so reconnecting needs a second server.
            using (var server = new EchoWebSocketServer())
            using (var next = new EchoWebSocketServer())
            {
                var conn = new WSConnectionWithListener();
                Assert.True(await conn.Connect($"ws://127.0.0.1:{server.Port}/echo", TimeSpan.FromSeconds(5)));
                Assert.Equal("hello", Text(await conn.Ask(Ascii("hello"), null, TimeSpan.FromSeconds(5))));
                // The listen task is captured before Disconnect, to check afterwards that it has
                // ended.
                var first = conn.Listener;
                Assert.True(await conn.Disconnect(TimeSpan.FromSeconds(5)));
                Assert.False(conn.IsConnected);
                // The next socket is opened only once the first listen loop has ended.
                Assert.True(await conn.Connect($"ws://127.0.0.1:{next.Port}/echo", TimeSpan.FromSeconds(5)));
                // Connect returning true on the second server means the first listen loop is
                // already complete.
                Assert.True(first.IsCompleted);
                Assert.Equal("again", Text(await conn.Ask(Ascii("again"), null, TimeSpan.FromSeconds(5))));
            }
        }

        /// <summary>
        /// The subclass only exposes the listen task that WSConnection keeps in its listener field.
        /// </summary>
        sealed class WSConnectionWithListener : WSConnection
        {
            public Task Listener => listener;
        }

        /// <summary>
        /// A minimal WebSocket server on 127.0.0.1 (Mono's HttpListener does not accept WebSockets):
        /// the RFC 6455 handshake, then every text message is sent back.
        /// </summary>
        sealed class EchoWebSocketServer : IDisposable
        {
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

            public EchoWebSocketServer()
            {
                listener.Start();
                // Serve accepts one client and runs until that client closes.
                Task.Run(Serve);
            }

            public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

            async Task Serve()
            {
                using (var client = await listener.AcceptTcpClientAsync())
                {
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    string line, key = null;
                    // Reads request headers up to the blank line. The key follows the 18
                    // characters of "Sec-WebSocket-Key:".
                    while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                        if (line.StartsWith("Sec-WebSocket-Key:")) key = line.Substring(18).Trim();
                    // The accept value is the Base64 SHA-1 of the key joined with the fixed GUID
                    // from RFC 6455.
                    var accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Ascii(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                    var response = Ascii($"HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: {accept}\r\n\r\n");
                    stream.Write(response, 0, response.Length);
                    while (true)
                    {
                        var head = ReadExactly(stream, 2);
                        // The low 7 bits of the second byte hold the payload length; the high bit
                        // is the mask flag.
                        int length = head[1] & 0x7F;
                        // A length of 126 means the real length follows as a 16-bit big-endian
                        // number.
                        if (length == 126) { var ext = ReadExactly(stream, 2); length = ext[0] << 8 | ext[1]; }
                        // Client frames are always masked, so four mask bytes are read
                        // unconditionally.
                        var mask = ReadExactly(stream, 4);
                        // Each payload byte is XORed with the mask byte at its position modulo 4.
                        var payload = ReadExactly(stream, length).Select((x, i) => (byte)(x ^ mask[i % 4])).ToArray();
                        // Opcode 8 is a close frame, which ends serving.
                        if ((head[0] & 0x0F) == 8) return;
                        // 0x81 marks a final text frame. The server sends it unmasked, with the
                        // length in a single byte.
                        var frame = new List<byte> { 0x81, (byte)payload.Length };
                        frame.AddRange(payload);
                        stream.Write(frame.ToArray(), 0, frame.Count);
                    }
                }
            }

            /// <summary>
            /// Stream.Read may return fewer bytes than asked, so it is repeated until count bytes
            /// are in. A return of 0 means the stream has ended.
            /// </summary>
            static byte[] ReadExactly(Stream stream, int count)
            {
                var buffer = new byte[count];
                for (int read = 0; read < count;)
                {
                    int n = stream.Read(buffer, read, count - read);
                    if (n == 0) throw new EndOfStreamException();
                    read += n;
                }
                return buffer;
            }

            /// <summary>
            /// Stopping the listener ends the wait of a Serve that was never connected to.
            /// </summary>
            public void Dispose() => listener.Stop();
        }
    }
}
