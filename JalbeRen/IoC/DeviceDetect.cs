/*
 * Discovers weighing terminals and wraps each in an IScaleController. Serial ports are probed in
 * parallel: CheckPort walks the baud list, Detect sends WINFO, and FindOutDevice maps the reported
 * device name to a display type. Network discovery broadcasts REQREPLY_ALL to every address
 * GetBroadcasts computes and collects replies for four seconds. It then either opens a WebSocket
 * to each hub and lists its devices through GetJalbeRenBOXDevices, or runs Detect over TCP.
 * DetectConnectionType picks the connection class from the shape of the connection string for
 * every probe, and each call creates and disposes its own connections.
 */
using BelvaTec;
using Newtonsoft.Json;
using NLog;
using JalbeRen.Controller;
using JalbeRen.Model;
using JalbeRen.Model.Implementation;
using JalbeRen.Protocol;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using WSConn;

namespace JalbeRen.IoC
{
    internal static class DeviceDetect
    {
        #region Private constants

        private static Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Tried in ascending order by CheckPort and DetectAndSetDefaultParamsPortCOM. A port is
        /// reported at the first rate that answers, so this order decides which rate wins when
        /// several respond.
        /// </summary>
        private static int[] listBauds = new int[] { 2400, 4800, 9600, 19200, 38400, 57600, 115200 };
        /// <summary>
        /// The only rate ConfirmAfterSetDefaultParamsPortCOM checks.
        /// </summary>
        private static Int32[] defaultBaud = new int[] { 4800 };

        #endregion

        #region Internal methods

        /// <summary>
        /// Wyszukiwanie wszystkich urządzeń (COM) podpiętych do serwera
        /// </summary>
        /// <returns>Lista podłączonych urządzeń</returns>
        internal static IScaleController[] DetectLocalDevices()
        {
            log.Trace(() => $"Wyszukiwanie podpiętych urządzeń COM.");
            // Each port runs on its own long-running task, so a thread-safe bag collects the
            // controllers. With no serial ports the task array is empty, WaitAll returns at once
            // and an empty array comes back.
            var result = new ConcurrentBag<IScaleController>();
            try
            {
                // If a task throws, WaitAll raises an aggregate exception that is only logged, and
                // controllers already added are still returned.
                Task.WaitAll(System.IO.Ports.SerialPort.GetPortNames().Select(x =>
                    Task.Factory.StartNew(() =>
                    {
                        var controller = CheckPort(x);
                        if (controller != null)
                        {
                            result.Add(controller);
                        }
                    }, TaskCreationOptions.LongRunning)).ToArray());
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            log.Trace(() => $"Znaleziono: {String.Join(";", result.Select(x => x.ConnectionString))}.");
            return result.ToArray();
        }
        /// <summary>
        /// Sends COMMDEF to every serial port at each rate in listBauds. It returns the connection
        /// string of a port that gave any non-empty reply, or an empty string when none did. Every
        /// exception is swallowed.
        /// </summary>
        internal static String DetectAndSetDefaultParamsPortCOM()
        {
            log.Trace(() => $"Wyszukiwanie podpiętych urządzeń COM i ustawienie podstawowych parametrów portu.");
            var result = String.Empty;
            var lockObj = new Object();
            try
            {
                Task.WaitAll(System.IO.Ports.SerialPort.GetPortNames().Select(port =>
                    Task.Factory.StartNew(() =>
                    {
                        for (var i = 0; i < listBauds.Length; i++)
                        {
                            // The shared lock lets only one probe run at a time across all port
                            // tasks, so ports are tried one after another despite having their own
                            // tasks; it also guards the write to result. When several ports
                            // answer, the last one to do so overwrites result.
                            lock (lockObj)
                            {
                                var inst = SetDefaultParamsCOM($"{port};{listBauds[i]};None;8;One", false);
                                if (!String.IsNullOrEmpty(inst))
                                {
                                    result = inst;
                                    // Leaves the baud loop for this port only; other ports keep
                                    // probing.
                                    break;
                                }
                            }
                        }
                    }, TaskCreationOptions.LongRunning)).ToArray());
            }
            catch (Exception)
            {
                //catch exceptions if unable to set default params and close connection
            }
            return result;
        }
        /// <summary>
        /// Same pattern as DetectAndSetDefaultParamsPortCOM, but tries only the rates in
        /// defaultBaud and checks them with CheckSI. Returns the matching connection string or an
        /// empty string.
        /// </summary>
        internal static String ConfirmAfterSetDefaultParamsPortCOM()
        {
            log.Trace(() => $"Wyszukiwanie podpiętych urządzeń COM i ustawienie podstawowych parametrów portu.");
            var result = String.Empty;
            var lockObj = new Object();
            try
            {
                Task.WaitAll(System.IO.Ports.SerialPort.GetPortNames().Select(port =>
                    Task.Factory.StartNew(() =>
                    {
                        for (var i = 0; i < defaultBaud.Length; i++)
                        {
                            lock (lockObj)
                            {
                                var inst = CheckSI($"{port};{defaultBaud[i]};None;8;One", true);
                                if (!String.IsNullOrEmpty(inst))
                                {
                                    result = inst;
                                    break;
                                }
                            }
                        }
                    }, TaskCreationOptions.LongRunning)).ToArray());
            }
            catch (Exception)
            {
                //catch exceptions if unable to set default params and close connection
            }
            return result;
        }
        /// <summary>
        /// Wyszukiwanie urządzeń JalbeRenBOX
        /// </summary>
        /// <returns>Lista podłączonych urządzeń</returns>
        internal static IScaleController[] DetectJalbeRenBOXDevices()
        {
            log.Trace(() => $"Wyszukiwanie podpiętych urządzeń JalbeRenBOX.");
            // Keyed by the address a hub reports, so each hub is queried by one task however many
            // replies it sends.
            var responsesUDP = new ConcurrentDictionary<IPAddress, Task<IScaleController[]>>();
            try
            {
                // Replies are concatenated per sender address because one answer may arrive in
                // several datagrams; the pattern is matched against the accumulated text.
                var buffers = new ConcurrentDictionary<IPAddress, String>();
                // The socket is bound to the same port it broadcasts to, so it can receive its own
                // request; the comparison with request below skips that datagram.
                using (var udpClient = new UdpClient(6005) { EnableBroadcast = true })
                {
                    var request = "REQREPLY_ALL\r\n";
                    // Sending runs on a separate, unawaited task so receiving starts at once. A
                    // failed send to one address is logged and the next address is still tried.
                    Task.Run(() =>
                    {
                        var data = Encoding.UTF8.GetBytes(request);
                        foreach (var broadcastAddr in GetBroadcasts())
                        {
                            try
                            {
                                udpClient.Send(data, data.Length, new IPEndPoint(broadcastAddr, 6005));
                            }
                            catch (Exception ex)
                            {
                                log.Error(ex);
                            }
                        }
                    });

                    // Replies are collected for four seconds. When no datagram arrives in time,
                    // Wait throws OperationCanceledException and the outer catch ends the loop;
                    // the ObjectDisposedException catch covers a receive on the closed client.
                    using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(4)))
                    {
                        while (!cts.IsCancellationRequested)
                        {
                            var task = udpClient.ReceiveAsync();
                            if (task != null)
                            {
                                task.Wait(cts.Token);
                                var response = Encoding.UTF8.GetString(task.Result.Buffer);
                                if (response != request)
                                {
                                    var buffer = buffers.AddOrUpdate(task.Result.RemoteEndPoint.Address, response, (a, s) => s + response);
                                    // Multiline lets $ match at each line end, and .* does not
                                    // cross lines, so REQREPLY_ALL and its IP_ADDRESS field must
                                    // sit on one line. The address used is the one the hub
                                    // reports, not the datagram's sender.
                                    var m = Regex.Match(buffer, @"REQREPLY_ALL.*\<IP_ADDRESS\=([^\>]+)\>.*$", RegexOptions.Multiline);
                                    IPAddress ip;
                                    if (m != null && m.Success && IPAddress.TryParse(m.Groups[1].Value, out ip))
                                    {
                                        // Only this receive loop adds entries, so the check before
                                        // TryAdd gives each address a single task.
                                        if (!responsesUDP.ContainsKey(ip))
                                        {
                                            responsesUDP.TryAdd(ip, Task.Factory.StartNew(() =>
                                            {
                                                try
                                                {
                                                    using (var connection = new WSConnection())
                                                    {
                                                        // A failed connect or any exception yields an empty
                                                        // array, so these tasks never fault and task.Result
                                                        // below does not throw.
                                                        if (connection.Connect($"ws://{ip}:7601/JalbeRenBOX", TimeSpan.FromSeconds(6)).Result)
                                                        {
                                                            return GetJalbeRenBOXDevices(connection);
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    log.Error(ex);
                                                }
                                                return new IScaleController[0];
                                            }, TaskCreationOptions.LongRunning));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                //telegram timeout
            }
            catch (ObjectDisposedException)
            {
                //ignore
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            try
            {
                // Blocks until every hub has answered or given up: up to six seconds to connect
                // plus six for the resource request.
                var tasks = responsesUDP.Values.ToArray();
                Task.WaitAll(tasks);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            // Merges all hub lists; Union also drops entries that compare equal.
            var result = responsesUDP.Values.Aggregate(new IScaleController[0], (list, task) => list.Union(task.Result).ToArray());
            log.Trace(() => $"Znaleziono: {String.Join(";", result.Select(x => x.ConnectionString))}.");
            return result;
        }

        /// <summary>
        /// Same broadcast-and-listen cycle as DetectJalbeRenBOXDevices, but on port 6000. Each reply
        /// must also carry a PORT_TCP field, and the terminal is then identified with Detect on
        /// ip:port.
        /// </summary>
        internal static IScaleController[] DetectLanDevices()
        {
            log.Trace(() => $"Wyszukiwanie podpiętych w lokalnej sieci LAN.");
            // Controllers are collected here, not from the task results, which are always empty
            // arrays.
            var result = new ConcurrentBag<IScaleController>();
            var responsesUDP = new ConcurrentDictionary<IPAddress, Task<IScaleController[]>>();
            try
            {
                var buffers = new ConcurrentDictionary<IPAddress, String>();
                using (var udpClient = new UdpClient(6000) { EnableBroadcast = true })
                {
                    var request = "REQREPLY_ALL\r\n";
                    Task.Run(() =>
                    {
                        var data = Encoding.UTF8.GetBytes(request);
                        foreach (var broadcastAddr in GetBroadcasts())
                        {
                            try
                            {
                                udpClient.Send(data, data.Length, new IPEndPoint(broadcastAddr, 6000));
                            }
                            catch (Exception ex)
                            {
                                log.Error(ex);
                            }
                        }
                    });

                    using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(4)))
                    {
                        while (!cts.IsCancellationRequested)
                        {
                            var task = udpClient.ReceiveAsync();
                            if (task != null)
                            {
                                task.Wait(cts.Token);
                                var response = Encoding.UTF8.GetString(task.Result.Buffer);
                                if (response != request)
                                {
                                    var buffer = buffers.AddOrUpdate(task.Result.RemoteEndPoint.Address, response, (a, s) => s + response);
                                    var mIp = Regex.Match(buffer, @"REQREPLY_ALL.*\<IP_ADDRESS\=([^\>]+)\>.*$", RegexOptions.Multiline);
                                    IPAddress ip;
                                    if (mIp != null && mIp.Success && IPAddress.TryParse(mIp.Groups[1].Value, out ip))
                                    {
                                        // A reply with an address but no parsable PORT_TCP is
                                        // skipped for now; buffers keep accumulating, so a later
                                        // datagram that completes the field still triggers
                                        // detection.
                                        var mPort = Regex.Match(buffer, @"REQREPLY_ALL.*\<PORT_TCP\=([^\>]+)\>.*$", RegexOptions.Multiline);
                                        int port;
                                        if (mPort != null && mPort.Success && Int32.TryParse(mPort.Groups[1].Value, out port))
                                        {
                                            if (!responsesUDP.ContainsKey(ip))
                                            {
                                                responsesUDP.TryAdd(ip, Task.Factory.StartNew(() =>
                                                {
                                                    try
                                                    {
                                                        // DetectConnectionType classifies an ip:port string
                                                        // as TCP, and false selects the 300 ms WINFO
                                                        // timeout.
                                                        var controller = Detect($"{ip}:{port}", false);
                                                        if (controller != null)
                                                        {
                                                            result.Add(controller);
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        log.Error(ex);
                                                    }
                                                    return new IScaleController[0];
                                                }, TaskCreationOptions.LongRunning));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                //telegram timeout
            }
            catch (ObjectDisposedException)
            {
                //ignore
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            try
            {
                var tasks = responsesUDP.Values.ToArray();
                Task.WaitAll(tasks);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            log.Trace(() => $"Znaleziono: {String.Join(";", result.Select(x => x.ConnectionString))}.");
            return result.ToArray();
        }
        /// <summary>
        /// Identyfikuje urządzenie
        /// </summary>
        /// <param name="connString">string połączenia</param>
        /// <returns>Urządzenie</returns>
        internal static IScaleController Detect(String connString, Boolean isLongTimeOut)
        {
            // An unrecognised string gives a null connection; the resulting exception is caught by
            // the outer handler, so the method returns null. isLongTimeOut picks a 2000 ms or 300
            // ms WINFO timeout.
            log.Trace(() => $"Identyfikacja urządzenia ({connString}).");
            try
            {
                using (var connection = DetectConnectionType(connString))
                {
                    var wsConnection = connection as WSConnection;
                    if (wsConnection != null)
                    {
                        // A WebSocket string names a hub plus one device. The hub's device list is
                        // fetched and the entry whose ENTRYPOINT ends the string is returned; if
                        // the connect fails, control falls through to the WINFO probe.
                        if (connection.Connect(connString, TimeSpan.FromSeconds(6)).GetAwaiter().GetResult())
                        {
                            //JalbeRenBOX
                            return GetJalbeRenBOXDevices(wsConnection).FirstOrDefault(x => connString?.EndsWith(x?.Info?.ENTRYPOINT) ?? false);
                        }
                    }
                    // WINFO is asked at most twice; an exception in the first attempt, such as a
                    // timeout, leads to the second.
                    if (connection.Connect(connString, TimeSpan.FromSeconds(2)).GetAwaiter().GetResult())
                    {
                        for (int i = 0; i < 2; i++)
                        {
                            try
                            {
                                var data = Encoding.UTF8.GetString(connection.Ask(Encoding.UTF8.GetBytes("WINFO\r\n"), null, TimeSpan.FromMilliseconds(isLongTimeOut ? 2000 : 300)).GetAwaiter().GetResult());
                                // Requires WINFO followed on the same line by > and CR LF, so a
                                // reply cut off before its end fails and the request is retried.
                                if (Regex.IsMatch(data, "WINFO.*\\>\\r\\n"))
                                {
                                    var info = ObjectFactory.New<IScaleInfo>(data);
                                    // The probing connection is disposed when the using block
                                    // ends, so the controller gets a new connection of the same
                                    // kind built from the same string.
                                    var newConnection = (connection is BelvaTecCOM) ? new BelvaTecCOM(connString) as IKBConn : new BelvaTecTCP(connString) as IKBConn;
                                    return FindOutDevice(info, newConnection);
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Trace(ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Trace(ex);
            }
            return null;
        }
        /// <summary>
        /// Set default params after identification device
        /// </summary>
        /// <param name="connString">string połączenia</param>
        /// <returns>Urządzenie</returns>
        internal static String SetDefaultParamsCOM(String connString, Boolean isLongTimeOut)
        {
            // Sends COMMDEF without a line ending and treats any non-empty reply as success,
            // returning connString; otherwise it returns an empty string. isLongTimeOut selects
            // 3000 ms or 300 ms. Errors from Ask are logged as errors, connection errors only at
            // trace level.
            log.Trace(() => $"Identyfikacja urządzenia ({connString}).");
            String result = String.Empty;
            try
            {
                using (var connection = DetectConnectionType(connString))
                {
                    if (connection.Connect(connString, TimeSpan.FromSeconds(2)).GetAwaiter().GetResult())
                    {
                        try
                        {
                            var response = Encoding.UTF8.GetString(connection.Ask(Encoding.UTF8.GetBytes("COMMDEF"), null, TimeSpan.FromMilliseconds(isLongTimeOut ? 3000 : 300)).GetAwaiter().GetResult());
                            if (!String.IsNullOrEmpty(response))
                            {
                                result = connString;
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Error(ex);
                        }
                    }
                    return result;
                }
            }
            catch (Exception ex)
            {
                log.Trace(ex);
            }
            return result;
        }
        /// <summary>
        /// Checkikowanie gdy nie wiadomo na jakich parametrach portu
        /// </summary>
        /// <param name="connString">string połączenia</param>
        /// <returns>Informacje o urzadzeniu i prarametrach portu</returns>
        internal static String CheckSI(String connString, Boolean isLongTimeOut)
        {
            // Sends SI up to three times with a 2.5 second timeout and succeeds on a reply
            // containing SI. An exception from Ask ends the attempts at once and leaves the result
            // empty.
            log.Trace(() => $"Identyfikacja urządzenia ({connString}).");
            String result = String.Empty;
            try
            {
                using (var connection = DetectConnectionType(connString))
                {
                    if (connection.Connect(connString, TimeSpan.FromSeconds(2)).GetAwaiter().GetResult())
                    {
                        try
                        {
                            for (int i = 0; i < 3; i++)
                            {
                                var response = Encoding.UTF8.GetString(connection.Ask(Encoding.UTF8.GetBytes("SI\r\n"), null, TimeSpan.FromMilliseconds(2500)).GetAwaiter().GetResult());
                                if (!String.IsNullOrEmpty(response) && response.Contains("SI"))
                                {
                                    result = connString;
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Error(ex);
                        }
                    }
                    return result;
                }
            }
            catch (Exception ex)
            {
                log.Trace(ex);
            }
            return result;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Wykrywanie rodzaju połączenia po użytym stringu
        /// </summary>
        /// <param name="connectionstring">tekstowe parametry połączenia</param>
        /// <returns>Obiekt połączeni z ustawionymi parametrami</returns>
        private static IKBConn DetectConnectionType(String connectionstring)
        {
            // Checked from most to least specific, because a WebSocket string also contains
            // ip:port and would otherwise be taken as TCP. COM3;4800;None;8;One matches the serial
            // pattern, and an empty or unmatched string returns null.
            if (!String.IsNullOrEmpty(connectionstring))
            {
                //WebSocket
                if (Regex.IsMatch(connectionstring, @"ws://((1\d{2}|2[0-4]\d|25[0-5]|\d{1,2})\.){3}(1\d{2}|2[0-4]\d|25[0-5]|\d{1,2}):7601/JalbeRenBOX"))
                {
                    return new WSConnection();
                }
                //TCP/IP
                if (Regex.IsMatch(connectionstring, @"((1\d{2}|2[0-4]\d|25[0-5]|\d{1,2})\.){3}(1\d{2}|2[0-4]\d|25[0-5]|\d{1,2}):\d+"))
                {
                    return new BelvaTecTCP();
                }
                //portCOM
                if (Regex.IsMatch(connectionstring, @"\w+\d*;\d+;\w+;\d+;\w+"))
                {
                    return new BelvaTecCOM();
                }
            }
            return null;
        }
        /// <summary>
        /// Wykrycie urządzenia na podstawie danych otrzymanych z WINFO
        /// </summary>
        /// <param name="info">dane o danych</param>
        /// <returns>obiekt urządzenia z ustawionymi parmetrami</returns>
        private static IScaleController FindOutDevice(IScaleInfo info, IKBConn conn)
        {
            // The first matching rule wins, so order matters. A name such as 12 R would also match
            // the later (2|8) *R rule, but the earlier rule rejects it. Likewise WLC/C/2 is
            // rejected, while WLC/C2 falls to the R8Display rule. A name that matches no rule is
            // logged and gives null.
            if (info != null)
            {
                if (Regex.IsMatch(info.DEVICE_NAME, @"(PS|AS|MASM|MPSM|MPST|PSMU) *R"))
                {
                    return new Controller.Implementation.RScaleController(new ASRDisplay(), conn, info);
                }
                if (Regex.IsMatch(info.DEVICE_NAME, @"4 *R|WTC"))
                {
                    return new Controller.Implementation.RScaleController(new R4Display(), conn, info);
                }
                if (Regex.IsMatch(info.DEVICE_NAME, @"12? *R|WLC */ *A(1|2)|WLC */ *C */ *2"))
                {
                    return null;
                }
                if (Regex.IsMatch(info.DEVICE_NAME, @"(2|8) *R|WLC */ *(F|C2)|(PUE)? *C315"))
                {
                    return new Controller.Implementation.RScaleController(new R8Display(), conn, info);
                }
            }
            log.Trace(() => $"Nieudana identyfikacja ({conn.ConnectionString}).");
            return null;
        }

        /// <summary>
        /// With no bauds given, every rate in listBauds is tried and the first device found is
        /// returned. Rates up to 10000 get the long WINFO timeout: 2400, 4800 and 9600 wait 2000
        /// ms, while 19200 and above wait 300 ms.
        /// </summary>
        private static IScaleController CheckPort(String portname, params Int32[] bauds)
        {
            try
            {
                if (bauds.Length == 0)
                {
                    bauds = listBauds;
                }
                for (int i = 0; i < bauds.Length; i++)
                {
                    var device = Detect($"{portname};{bauds[i]};None;8;One", bauds[i] <= 10000);
                    if (device != null)
                    {
                        return device;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Trace(ex);
            }
            return null;
        }

        private static IScaleController[] GetJalbeRenBOXDevices(WSConnection conn)
        {
            try
            {
                Protocol.JalbeRenResponseResources response = null;
                var request = new Protocol.JalbeRenRequestResources();
                var cstr = conn.ConnectionString.Substring(0, conn.ConnectionString.IndexOf("JalbeRenBOX"));
                conn.Ask(Encoding.UTF8.GetBytes(request.Format()), data =>
                    {
                        var res = Protocol.JalbeRenFrame.Parse(Encoding.UTF8.GetString(data)) as Protocol.JalbeRenResponseResources;
                        if (res != null)
                        {
                            response = res;
                            return true;
                        }
                        return false;
                    }, TimeSpan.FromSeconds(6)).Wait();
                if (response != null)
                {
                    return response.DEVICES.Select(x =>
                        new Controller.Implementation.WSScaleController(new WSDisplay(), new WSConnection(cstr + x.ENTRYPOINT), x)).ToArray();
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            return new IScaleController[0];
        }
        private static IPAddress CreateBroadcastAddr(IPAddress hostIP, IPAddress maskIP)
        {
            if (maskIP != null && hostIP != null)
            {
                var inverseMask = new Byte[4];
                var broadcastAddr = new Byte[4];

                for (int i = 0; i < 4; i++)
                {
                    inverseMask[i] = (Byte)(~maskIP.GetAddressBytes().ElementAt(i));
                    broadcastAddr[i] = (Byte)(hostIP.GetAddressBytes().ElementAt(i) | inverseMask[i]);
                }
                return new IPAddress(broadcastAddr);
            }
            return null;
        }

        /// <summary>
        /// Starts with the limited broadcast 255.255.255.255. It then adds the subnet broadcast of
        /// each IPv4 address in the DNS host entry, using the mask of the interface that carries
        /// that address.
        /// </summary>
        private static IPAddress[] GetBroadcasts()
        {
            var result = new List<IPAddress>() { IPAddress.Broadcast };
            var ips = new List<IPAddress>();
            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    ips.Add(ip);
                }
            }
            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (var unicastIPAddressInformation in networkInterface.GetIPProperties().UnicastAddresses)
                {
                    foreach (var ip in ips)
                    {
                        // Addresses are compared as strings to pair a DNS address with its
                        // interface, and so with its mask.
                        if (unicastIPAddressInformation.Address.ToString() == ip.ToString())
                        {
                            var broad = CreateBroadcastAddr(ip, unicastIPAddressInformation.IPv4Mask);
                            if (broad != null)
                            {
                                result.Add(broad);
                            }
                        }
                    }
                }
            }
            // Ensures the limited broadcast is present; with no matching interface, it is the only
            // entry.
            if (!result.Any(x => x.Equals(IPAddress.Broadcast)))
            {
                result.Add(IPAddress.Broadcast);
            }
            return result.ToArray();
        }

        #endregion
    }
}
