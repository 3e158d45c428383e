/*
 * What RScaleController and WSScaleController share: while kept alive, a background loop connects
 * the connection to ConnectionString, reconnects it when it drops and lets the subclass refresh the
 * display. Keys from the display and the factory access switch go to the terminal as R03 requests.
 */
using BelvaTec;
using JalbeRen.Model;
using NLog;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace JalbeRen.Controller.Implementation
{
    public abstract class ScaleController : IScaleController
    {
        protected static Logger log = LogManager.GetCurrentClassLogger();
        private string connectionString;
        /// <summary>
        /// Token source of the running keep-alive loop; it is null whenever no loop has been
        /// started or it has been stopped.
        /// </summary>
        private CancellationTokenSource alive;

        protected ScaleController(IDisplay display, IKBConn conn, IScaleInfo info)
        {
            Display = display;
            Conn = conn;
            Info = info;
            // Takes its first value from the connection itself, so KeepAlive uses the connection's
            // own address until a caller assigns a new one.
            connectionString = conn.ConnectionString;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IDisplay Display { get; }

        public IKBConn Conn { get; }

        public IScaleInfo Info { get; }

        public string ConnectionString
        {
            get => connectionString;
            set
            {
                // Only a real change stores the value and raises PropertyChanged.
                if (value == connectionString) return;
                connectionString = value;
                NotifyChange();
            }
        }

        /// <summary>
        /// Pause between two refreshes of the display.
        /// </summary>
        private static readonly TimeSpan RefreshInterval = TimeSpan.FromMilliseconds(200);

        public void KeepConnAlive(bool flag)
        {
            // Any loop started earlier is asked to stop before a new one is started, so repeated
            // calls with true do not pile up loops.
            alive?.Cancel();
            alive = null;
            if (flag)
            {
                // The lambda captures this local source rather than the field, so the loop keeps
                // its own token after the field is replaced or set to null.
                var cts = alive = new CancellationTokenSource();
                Task.Run(() => KeepAlive(cts.Token));
            }
        }

        private async Task KeepAlive(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    if (!Conn.IsConnected)
                        await Conn.Connect(ConnectionString, TimeSpan.FromSeconds(5));
                    // Checked again because Connect can return after its five-second limit without
                    // the connection being open, and then Refresh is skipped for this pass.
                    if (Conn.IsConnected)
                        await Refresh(token);
                }
                catch (Exception ex)
                {
                    // A failed connect or refresh is only logged; the loop goes on and tries again
                    // after the next pause.
                    log.Trace(ex);
                }
                try
                {
                    // Cancelling the token ends the wait early, and the exception is swallowed so
                    // the loop condition ends the loop.
                    await Task.Delay(RefreshInterval, token);
                }
                catch (OperationCanceledException) { }
            }
            try
            {
                // Runs once after the loop has ended, so stopping the loop also closes the
                // connection.
                await Conn.Disconnect();
            }
            catch (Exception ex)
            {
                log.Trace(ex);
            }
        }

        /// <summary>
        /// Brings Display.DisplayState up to date while the connection is open.
        /// </summary>
        protected abstract Task Refresh(CancellationToken token);

        /// <summary>
        /// The display turns the click into a key code, and a code of zero or less means no key was
        /// hit. The method is async void, so every failure of the request must be caught here.
        /// </summary>
        public async void PressButton(Point clickPoint, Size imageSize)
        {
            var code = Display.PressButton(clickPoint, imageSize);
            if (code > 0)
            {
                try
                {
                    await Request(TimeSpan.FromSeconds(2), "KEY", code);
                }
                catch (Exception ex)
                {
                    log.Trace(ex);
                }
            }
        }

        public void KeyboardEvent(int keyValue, bool upDown) => Display.KeyboardEvent(keyValue, upDown);

        public async Task<bool> ChangeFactoryAccess(bool flag)
        {
            try
            {
                var value = flag ? "1" : "0";
                var response = await Request(TimeSpan.FromSeconds(3), "FACTORY", value);
                // Success means the response echoes the requested value as its second field:
                // sending FACTORY 1 and getting back FACTORY, 1 gives true. A missing field gives
                // null and thus false.
                return response.Fields.ElementAtOrDefault(1) == value;
            }
            catch (Exception ex)
            {
                log.Trace(ex);
                return false;
            }
        }

        /// <summary>
        /// Sends an R03 request and gives back the terminal's response to the same command.
        /// </summary>
        protected async Task<R03Frame> Request(TimeSpan timeout, params object[] fields)
        {
            var command = fields[0].ToString();
            var data = await Conn.Ask(R03Frame.NewFromObjects(fields).Bytes, frame =>
            {
                var r03 = R03Frame.Detect(frame);
                // Frames that are not R03 responses, or that answer a different command, are not
                // taken as the reply.
                return r03?.Type == R03Frame.Direction.Response && r03.Fields.FirstOrDefault() == command;
            }, timeout);
            return R03Frame.New(data);
        }

        public virtual void Dispose()
        {
            // The loop is stopped before the connection and display are disposed.
            KeepConnAlive(false);
            Conn.Dispose();
            Display.Dispose();
        }

        /// <summary>
        /// CallerMemberName fills in the name of the calling property, such as ConnectionString.
        /// </summary>
        protected void NotifyChange([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
