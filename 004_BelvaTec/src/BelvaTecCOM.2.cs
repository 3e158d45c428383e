using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BelvaTec
{

    public class BelvaTecCOM : BelvaTecBase
    {
        protected string connectionstring;

        public SerialPort SerialPort { get; protected set; } = null;

        protected Boolean serialstate = false;

        // 数据缓冲区
        protected byte[] buffer = new byte[1024 * 100];

        public BelvaTecCOM() { }

        public BelvaTecCOM(string connectionString) { connectionstring = connectionString; }

        public BelvaTecCOM(SerialPort port) => Listen(SerialPort = port);

        public override string ConnectionString
        {
            get
            {
                if (IsConnected) connectionstring = SerialPort.PortName + ";" + SerialPort.BaudRate + ";" + SerialPort.Parity + ";" + SerialPort.DataBits + ";" + SerialPort.StopBits;
                return connectionstring;
            }
        }

        public override bool IsConnected
        {
            get
            {
                if (serialstate != _isconnected) NotifyChange("IsConnected"); return serialstate;
            }
        }

        public override async Task<bool> Connect(string connectionstring, CancellationToken token)
        {
            string[] data = connectionstring.Split(';');
            // 串口名称
            string portname = data[0];
            // 波特率
            int baudrate = 0;
            // 校验位
            Parity parity;
            // 数据位
            int databits = 0;
            // 停止位
            StopBits stopbits;
            if (portname != null && Int32.TryParse(data[1], out baudrate) && Enum.TryParse(data[2], out parity) && Int32.TryParse(data[3], out databits) && Enum.TryParse(data[4], out stopbits))
            {
                await Disconnect(token);
                this.connectionstring = $"{portname};{baudrate};{parity};{databits};{stopbits}";
                SerialPort serial = new SerialPort(portname, baudrate, parity, databits, stopbits);
                serial.Open();
                if (serial.IsOpen) Listen(SerialPort = serial);
                else serial.Dispose();
                return IsConnected;
            }
            else throw new ArgumentException("connectionstring");
        }

        public override Task<bool> Disconnect(CancellationToken token)
        {
            try { SerialPort?.Close(); } catch { }
            try { SerialPort?.Dispose(); } catch { }
            SerialPort = null;
            return Task.FromResult(!IsConnected);
        }

        public override async Task<bool> Send(byte[] message, CancellationToken token)
        {
            if (!IsConnected || !(message?.Length > 0)) return false;
            await SerialPort.BaseStream.WriteAsync(message, 0, message.Length, token);
            return true;
        }

        protected virtual Boolean _isconnected => (serialstate = SerialPort?.IsOpen == true);

        protected void Listen(SerialPort port)
        {
            try
            {
                if (IsConnected) port.BaseStream.BeginRead(buffer, 0, buffer.Length, (state) =>
                {
                    try
                    {
                        SerialPort _port = state.AsyncState as SerialPort;
                        int len = _port.BaseStream.EndRead(state);

                        ReportReceivedData(buffer.Take(len).ToArray());

                        if (_port == SerialPort) Listen(_port);
                    }
                    catch { }
                }, port);
            }
            catch { }
        }
    }
}
