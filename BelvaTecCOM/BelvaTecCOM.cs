/*
 * Wraps one serial port as a device link: a five-part connection setting such as
 * "COM3;9600;None;8;One" is parsed in Connect, which closes any previous port, opens a new one and
 * starts Listen. Listen keeps a single asynchronous read outstanding, passes each chunk to
 * ReportReceivedData and re-arms, through the pool's common queue, only while that port is still
 * the current SerialPort. Disconnect clears SerialPort, which stops the read loop, and closes the
 * port only once the read in flight has ended. Reading IsConnected refreshes the cached
 * serialstate and raises a change notification whenever it differs from the last reading.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BelvaTec
{
    /// <summary>
    /// 输入连接COM串口通知基类。
    /// 该类直接继承至：<see cref="BelvaTecBase"/>。
    /// </summary>
    public class BelvaTecCOM : BelvaTecBase
    {
        /// <summary>
        /// 初始化<see cref="BelvaTecCOM"/>的新实例。
        /// </summary>
        public BelvaTecCOM()
        {

        }

        /// <summary>
        /// 初始化<see cref="BelvaTecCOM"/>的新实例。
        /// </summary>
        /// <param name="connectionString">连接字符串。</param>
        public BelvaTecCOM(string connectionString)
        {
            // Only stores the setting; no port is opened until Connect is called.
            connectionstring = connectionString;
        }

        /// <summary>
        /// 初始化<see cref="BelvaTecCOM"/>的新实例。
        /// </summary>
        /// <param name="port">已经建立连接的<see cref="SerialPort"/>实例。</param>
        public BelvaTecCOM(SerialPort port)
        {
            // Assigns the given port and starts reading at once; if it is not open, Listen issues
            // no read.
            Listen(SerialPort = port);
        }

        /// <summary>
        /// 获取当前连接的<see cref="SerialPort"/>。
        /// </summary>
        public SerialPort SerialPort { get; protected set; }

        /// <summary>
        /// 获取连接字符串。
        /// </summary>
        public override string ConnectionString
        {
            get
            {
                if (IsConnected)
                {
                    // While connected, the setting is rebuilt from the live port, so it reflects
                    // the port's current values.
                    connectionstring = SerialPort.PortName + ";" + SerialPort.BaudRate + ";" + SerialPort.Parity + ";" + SerialPort.DataBits + ";" + SerialPort.StopBits;
                }
                return connectionstring;
            }
        }

        /// <summary>
        /// 获取是否已经建立连接。
        /// </summary>
        public override bool IsConnected
        {
            get
            {
                // The left operand holds the previous serialstate; evaluating _isconnected then
                // overwrites it, so a notification fires once per observed change.
                if (serialstate != _isconnected)
                    NotifyChange("IsConnected");
                return serialstate;
            }
        }

        /// <summary>
        /// 建立连接。
        /// </summary>
        /// <param name="connectionstring">连接字符串。</param>
        /// <param name="token">此任务的取消标记。</param>
        /// <returns>指示是否已经连接并建立监听状态的连接状态信息。</returns>
        /// <exception cref="ArgumentException">无效的连接字符串。</exception>
        /// <exception cref="UnauthorizedAccessException"><paramref name="connectionstring"/>上指定的端口被另一个进程所占。</exception>
        /// <exception cref="InvalidOperationException">指定的端口在操作系统上处于打开状态。</exception>
        public override async Task<bool> Connect(string connectionstring, CancellationToken token)
        {
            var kvs = connectionstring.Split(';');
            var portname = kvs[0];
            // Enum.TryParse accepts member names or their numbers, such as "None" or "One".
            if (portname != null && kvs.Length >= 5 && int.TryParse(kvs[1], out var baudrate) && Enum.TryParse<Parity>(kvs[2], out var parity) && int.TryParse(kvs[3], out var databits) && Enum.TryParse<StopBits>(kvs[4], out var stopbits))
            {
                // Releases the old port first; its pending read then no longer matches SerialPort
                // and stops re-arming.
                await Disconnect(token);
                // Stores the parsed values in one normalized form.
                this.connectionstring = string.Format("{0};{1};{2};{3};{4}", portname, baudrate, parity, databits, stopbits);
                // A finite read timeout ends a pending read on a silent device, which Disconnect
                // waits for before it closes the port; Listen reads on after a timeout.
                var port = new SerialPort(portname, baudrate, parity, databits, stopbits) { ReadTimeout = 250 };
                // May throw the documented access and state exceptions.
                port.Open();
                if (port.IsOpen)
                {
                    Listen(SerialPort = port);
                }
                else
                {
                    port.Dispose();
                }
                // Reading IsConnected here also raises the change notification for the new port.
                return IsConnected;
            }
            throw new ArgumentException("connectionstring");
        }

        /// <summary>
        /// 断开连接。
        /// </summary>
        /// <param name="token">此任务的取消标记。</param>
        /// <returns>指示是否已经连接并建立监听状态的连接状态信息。</returns>
        public override Task<bool> Disconnect(CancellationToken token)
        {
            // With SerialPort null, a read callback still in flight will not call Listen again.
            SerialPort port;
            lock (buffer) { port = SerialPort; SerialPort = null; }
            // The read in flight is let end before the port is closed: under Mono, a read pending
            // on a closed descriptor goes on waiting and then reads whatever has been opened under
            // its number meanwhile, such as a socket. In the read's own callback it has ended.
            reading?.AsyncWaitHandle.WaitOne(1000);
            // Failures are swallowed so Disconnect always reaches the result below.
            try { port?.Close(); }
            catch { }
            try { port?.Dispose(); }
            catch { }
            // Yields true once no open port remains.
            return Task.FromResult(!IsConnected);
        }

        /// <summary>
        /// 发送已经编码后的数据到设备。
        /// </summary>
        /// <param name="message">已经编码后的数据。</param>
        /// <param name="token">此任务的取消标记。</param>
        /// <returns>数据发送是否成功。</returns>
        public override async Task<bool> Send(byte[] message, CancellationToken token)
        {
            // A null or empty message returns false without writing.
            if (IsConnected && message?.Length > 0)
            {
                // A synchronous write on a worker: where the port's stream has no asynchronous
                // write of its own (Mono), WriteAsync would wait for the pending read of Listen.
                var port = SerialPort;
                await Task.Run(() => port.BaseStream.Write(message, 0, message.Length), token);
                return true;
            }
            return false;
        }

        #region Protected

        /// <summary>
        /// 获取当前<see cref="SerialPort"/>是否处于可以收发数据的状态。
        /// </summary>
        protected virtual bool _isconnected => (serialstate = SerialPort?.IsOpen == true);

        /// <summary>
        /// 等待设备回应信息。
        /// </summary>
        /// <param name="port">等待的对象。</param>
        protected void Listen(SerialPort port)
        {
            try
            {
                if (IsConnected)
                    // Checked again and armed under the lock in which Disconnect clears SerialPort,
                    // so that Disconnect sees, and waits for, every read begun on the port that it
                    // closes. IsConnected, which may raise a change notification, stays outside it.
                    lock (buffer)
                        if (port == SerialPort)
                            reading = port.BaseStream.BeginRead(buffer, 0, buffer.Length, (state) =>
                            {
                                try
                                {
                                    // The port comes from the async state, not from SerialPort,
                                    // which may have changed meanwhile.
                                    var p = state.AsyncState as SerialPort;
                                    var len = p.BaseStream.EndRead(state);
                                    // Copies only the bytes read, for example a 12-byte array when
                                    // len is 12, before the shared buffer is reused.
                                    ReportReceivedData(buffer.Take(len).ToArray());
                                    // The next read starts only after this copy, so one read at a
                                    // time uses buffer. No byte read (Mono, once the device has
                                    // hung up) ends the reading as a read error does. The next read
                                    // is armed through the pool's common queue: under Mono,
                                    // BeginRead reads synchronously on a pool thread, and armed
                                    // from here it would go on this thread's own queue, ahead of
                                    // all other work, so that each open port held a thread.
                                    if (p == SerialPort) { if (len > 0) ThreadPool.QueueUserWorkItem(_ => Listen(p)); else Disconnect(); }
                                }
                                catch (TimeoutException)
                                {
                                    if (state.AsyncState == SerialPort) ThreadPool.QueueUserWorkItem(port => Listen((SerialPort)port), state.AsyncState);
                                }
                                // Any other read error ends the reading of the port: the port is
                                // released, so that IsConnected turns false and a new Connect can
                                // read again.
                                catch (Exception)
                                {
                                    if (state.AsyncState == SerialPort) Disconnect();
                                }
                            }, port);
            }
            catch (Exception) { }
        }

        #endregion

        #region Private

        /// <summary>
        /// Last observed open state, kept for change detection.
        /// </summary>
        protected bool serialstate;

        protected string connectionstring;

        /// <summary>
        /// Shared receive buffer for every read on this instance.
        /// </summary>
        protected byte[] buffer = new byte[102400];

        /// <summary>
        /// The read that Listen has in flight.
        /// </summary>
        protected IAsyncResult reading;

        #endregion
    }
}
