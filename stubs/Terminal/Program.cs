/*
 * Stand-in for the devices JalbeRen talks to (a weighing terminal and a JalbeRenBOX hub are devices,
 * not rebuilt here). One program plays:
 *   --serial <path> <name>  a terminal on a serial line (the far end of a socat pty pair),
 *   --tcp <port> <name>     a terminal on TCP, found by LAN discovery (UDP 6000),
 *   --hub <name>            a JalbeRenBOX hub with one device of that name: UDP 6005 discovery and
 *                           WebSocket ws://<ip>:7601/JalbeRenBOX and /JalbeRenBOX/1.
 * <name> is the DEVICE_NAME answered to WINFO: "PS R" (56 bytes of display memory), "4 R" or "8 R"
 * (9 bytes). Each terminal keeps its own state: the display shows the last key code received, and a
 * symbol shows that factory access is unlocked. Everything received is printed.
 */
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

var terminals = new List<Terminal>();
Terminal hub = null;
int tcpPort = 0;
var tasks = new List<Task>();
for (int i = 0; i + 1 < args.Length; i++)
{
    switch (args[i])
    {
        case "--serial":
            var serial = new Terminal(args[i + 2], "RS232", "serial");
            var path = args[i + 1];
            tasks.Add(Task.Run(() => serial.ServeSerial(path)));
            i += 2;
            break;
        case "--tcp":
            tcpPort = int.Parse(args[i + 1]);
            var lan = new Terminal(args[i + 2], "TCP", "tcp");
            tasks.Add(Task.Run(() => lan.ServeTcp(tcpPort)));
            tasks.Add(Task.Run(() => Discovery.Answer(6000, $"<PORT_TCP={tcpPort}>")));
            i += 2;
            break;
        case "--hub":
            hub = new Terminal(args[i + 1], "JalbeRenBOX", "hub");
            tasks.Add(Task.Run(() => Discovery.Answer(6005, "")));
            i += 1;
            break;
    }
}

if (hub != null)
{
    var builder = WebApplication.CreateBuilder();
    builder.Logging.SetMinimumLevel(LogLevel.Warning);
    var app = builder.Build();
    app.Urls.Add("http://0.0.0.0:7601");
    app.UseWebSockets();
    app.Map("/JalbeRenBOX/{device?}", async (HttpContext context, string device) =>
    {
        if (!context.WebSockets.IsWebSocketRequest) { context.Response.StatusCode = 400; return; }
        using var socket = await context.WebSockets.AcceptWebSocketAsync();
        await hub.ServeWebSocket(socket, device != null);
    });
    tasks.Add(app.RunAsync());
}
Console.WriteLine("stand-in ready");
// Ends when a part does: the web host stops on SIGTERM, while the other loops run until the end.
await await Task.WhenAny(tasks);

class Terminal
{
    readonly string name, transmission, tag;
    readonly byte[] memory;
    readonly object sync = new();
    static int count;
    readonly int serialNumber = 1000 + Interlocked.Increment(ref count);
    long lastKey;
    bool factory;

    public Terminal(string name, string transmission, string tag)
    {
        this.name = name;
        this.transmission = transmission;
        this.tag = $"{tag} {name}";
        memory = new byte[name.StartsWith("PS") ? 56 : 9];
        Render();
    }

    /// <summary>Changes whenever the display memory does.</summary>
    public int Version { get; private set; }

    public ScaleInfoJson Info => new(name, transmission) { SERIAL_NUMBER = serialNumber.ToString() };

    /// <summary>
    /// Takes the complete requests out of a receive buffer (lines ending in CR LF, and the bare
    /// COMMDEF) and gives back the answers.
    /// </summary>
    public IEnumerable<byte[]> Process(List<byte> buffer)
    {
        var answers = new List<byte[]>();
        while (true)
        {
            int end = -1;
            for (int i = 0; i + 1 < buffer.Count; i++)
                if (buffer[i] == 13 && buffer[i + 1] == 10) { end = i + 2; break; }
            if (end < 0 && Encoding.Latin1.GetString(buffer.Take(7).ToArray()) == "COMMDEF") end = 7;
            if (end < 0) return answers;
            var request = buffer.Take(end).ToArray();
            buffer.RemoveRange(0, end);
            var answer = Answer(request);
            if (answer != null) answers.Add(answer);
        }
    }

    byte[] Answer(byte[] request)
    {
        var text = Encoding.Latin1.GetString(request);
        if (text.StartsWith("WINFO"))
        {
            Log(text);
            return Ascii($"WINFO<DEVICE_TYPE=TERMINAL><TRANSMISSION_TYPE={transmission}><SOFTWARE_VERSION=1.0.0><DEVICE_NAME={name}><SERIAL_NUMBER={serialNumber}>\r\n");
        }
        if (text.StartsWith("SI"))
        {
            Log(text);
            return Ascii("SI        0.000 kg\r\n");
        }
        if (text.StartsWith("COMMDEF"))
        {
            Log(text);
            return Ascii("COMMDEF OK\r\n");
        }
        if (request.Length < 7 || request[0] != 6) { Log("unknown " + text); return null; }
        var fields = text.Substring(3, text.Length - 7).TrimEnd('\t').Split('\t');
        byte crc = 0;
        for (int i = 0; i < request.Length - 4; i++) crc ^= request[i];
        if (text.Substring(text.Length - 4, 2) != crc.ToString("X2")) { Log("bad CRC " + text); return null; }
        if (fields[0] != "DISPLAY") Log(string.Join(" ", fields));
        lock (sync)
        {
            switch (fields[0])
            {
                case "DISPLAY":
                    return R03("DISPLAY", Convert.ToHexString(memory));
                case "KEY" when fields.Length > 1 && long.TryParse(fields[1], out var key):
                    lastKey = key;
                    Render();
                    return R03("KEY", fields[1]);
                case "FACTORY" when fields.Length > 1 && (fields[1] == "1" || fields[1] == "0"):
                    factory = fields[1] == "1";
                    Render();
                    return R03("FACTORY", fields[1]);
                default:
                    return R03(fields[0], "ERROR");
            }
        }
    }

    static readonly string[] Digits = { "ABCDEF", "BC", "ABDEG", "ABCDG", "BCFG", "ACDFG", "ACDEFG", "ABC", "ABCDEFG", "ABCDFG" };

    /// <summary>
    /// Writes the last key code, right-aligned, into the seven-segment digits of the memory, and
    /// the factory flag into one symbol bit.
    /// </summary>
    void Render()
    {
        Array.Clear(memory);
        bool asr = memory.Length == 56;
        // ASR: digits id8..id1 are rows 47..54, bits A B F G C E D DP; R4/R8: id6..id1 are rows 0..5, bits A B C P F G E D.
        string bits = asr ? "ABFGCED" : "ABC?FGED";
        int first = asr ? 47 : 0, count = asr ? 8 : 6;
        var digits = lastKey.ToString().PadLeft(count).Substring(0, count);
        for (int d = 0; d < count; d++)
            if (char.IsDigit(digits[d]))
                foreach (var segment in Digits[digits[d] - '0'])
                    memory[first + d] |= (byte)(1 << bits.IndexOf(segment));
        if (factory) memory[asr ? 38 : 6] |= 0x80; // S1 (ASR) or F1 (R4/R8)
        Version++;
    }

    public string Svg()
    {
        lock (sync)
            return $"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"400\" height=\"120\"><rect width=\"400\" height=\"120\" fill=\"#101810\"/>" +
                   $"<text x=\"380\" y=\"80\" font-size=\"56\" fill=\"#ff3c28\" text-anchor=\"end\">{lastKey}</text>" +
                   (factory ? "<text x=\"20\" y=\"30\" font-size=\"18\" fill=\"#ff3c28\">FACTORY</text>" : "") + "</svg>";
    }

    static byte[] R03(params string[] fields)
    {
        var text = "\u0007" + "01" + string.Concat(fields.Select(f => f + "\t"));
        byte crc = 0;
        foreach (var b in Encoding.Latin1.GetBytes(text)) crc ^= b;
        return Ascii(text + crc.ToString("X2") + "\r\n");
    }

    static byte[] Ascii(string text) => Encoding.Latin1.GetBytes(text);

    void Log(string text) => Console.WriteLine($"[{tag}] <- {text.TrimEnd('\r', '\n')}");

    public void ServeSerial(string path)
    {
        using var stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
        Console.WriteLine($"[{tag}] on {path}");
        Serve(stream);
    }

    public async Task ServeTcp(int port)
    {
        var listener = new TcpListener(IPAddress.Any, port);
        listener.Start();
        Console.WriteLine($"[{tag}] on TCP {port}");
        while (true)
        {
            var client = await listener.AcceptTcpClientAsync();
            _ = Task.Run(() => { using (client) Serve(client.GetStream()); });
        }
    }

    void Serve(Stream stream)
    {
        var buffer = new List<byte>();
        var chunk = new byte[4096];
        try
        {
            int count;
            while ((count = stream.Read(chunk, 0, chunk.Length)) > 0)
            {
                buffer.AddRange(chunk.Take(count));
                foreach (var answer in Process(buffer))
                {
                    stream.Write(answer);
                    stream.Flush();
                }
            }
        }
        catch (IOException) { }
    }

    /// <summary>
    /// The hub: on a device's path the display is pushed as SVG text whenever it changes; R03
    /// requests are answered as the terminal answers them, and the resources request on any path.
    /// </summary>
    public async Task ServeWebSocket(WebSocket socket, bool device)
    {
        using var cts = new CancellationTokenSource();
        var sending = new SemaphoreSlim(1, 1);
        async Task Send(string text)
        {
            await sending.WaitAsync();
            try { await socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, cts.Token); }
            finally { sending.Release(); }
        }
        var pushing = device ? Task.Run(async () =>
        {
            int shown = -1;
            while (!cts.IsCancellationRequested && socket.State == WebSocketState.Open)
            {
                if (shown != Version) { shown = Version; await Send(Svg()); }
                await Task.Delay(200);
            }
        }) : Task.CompletedTask;
        var message = new List<byte>();
        var chunk = new byte[4096];
        try
        {
            while (socket.State == WebSocketState.Open)
            {
                var result = await socket.ReceiveAsync(chunk, CancellationToken.None);
                if (result.MessageType == WebSocketMessageType.Close) break;
                message.AddRange(chunk.Take(result.Count));
                if (!result.EndOfMessage) continue;
                var text = Encoding.UTF8.GetString(message.ToArray());
                if (text.TrimStart().StartsWith("{"))
                    await Send(Resources(text));
                else
                    foreach (var answer in Process(message))
                        await Send(Encoding.Latin1.GetString(answer));
                message.Clear();
            }
        }
        catch (WebSocketException) { }
        cts.Cancel();
        try { await pushing; } catch (Exception) { }
    }

    string Resources(string text)
    {
        Log(text);
        var request = JsonNode.Parse(text);
        if (request?["FRAME"]?.GetValue<string>() != "JalbeRenRequestResources") return "{}";
        var response = new JsonObject
        {
            ["ID"] = request["ID"]?.GetValue<int>() ?? 0,
            ["FRAME"] = "JalbeRenResponseResources",
            ["REQUEST"] = request.DeepClone(),
            ["DEVICES"] = new JsonArray(JsonSerializer.SerializeToNode(Info with { ENTRYPOINT = "JalbeRenBOX/1" })),
        };
        return response.ToJsonString();
    }
}

record ScaleInfoJson(string DEVICE_NAME, string TRANSMISSION_TYPE)
{
    public string DEVICE_TYPE { get; init; } = "TERMINAL";
    public string SOFTWARE_VERSION { get; init; } = "1.0.0";
    public string SERIAL_NUMBER { get; init; }
    public string ENTRYPOINT { get; init; }
}

static class Discovery
{
    /// <summary>
    /// Answers REQREPLY_ALL on the port with this machine's address on the asking network.
    /// </summary>
    public static async Task Answer(int port, string extra)
    {
        using var udp = new UdpClient(new IPEndPoint(IPAddress.Any, port)) { EnableBroadcast = true };
        Console.WriteLine($"[discovery] on UDP {port}");
        while (true)
        {
            var received = await udp.ReceiveAsync();
            var text = Encoding.UTF8.GetString(received.Buffer);
            if (!text.StartsWith("REQREPLY_ALL\r\n")) continue;
            Console.WriteLine($"[discovery {port}] <- REQREPLY_ALL from {received.RemoteEndPoint}");
            using var probe = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            probe.Connect(received.RemoteEndPoint);
            var address = ((IPEndPoint)probe.LocalEndPoint).Address;
            var answer = Encoding.UTF8.GetBytes($"REQREPLY_ALL<IP_ADDRESS={address}>{extra}\r\n");
            await udp.SendAsync(answer, answer.Length, received.RemoteEndPoint);
        }
    }
}
