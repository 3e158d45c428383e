/*
 * Exercises device detection and the scale controllers against live terminals reached over a
 * serial port, the LAN and a hub, so every expectation depends on those devices answering.
 * Displays update in the background, so the tests poll through WaitFor instead of reading once.
 * Tests that open a connection call KeepConnAlive(true) first and dispose the controller in a
 * finally or using block, so it is released even when an assertion fails.
 */
using BelvaTec;
using JalbeRen.Controller;
using JalbeRen.Controller.Implementation;
using JalbeRen.IoC;
using JalbeRen.Model.Implementation;
using JalbeRen.View;
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

// One test at a time: run side by side under Mono, the first uses of System.Drawing and the
// forms sometimes never returned (the whole run hung before any test ended).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalbeRen.Tests
{
    /// <summary>
    /// Against the stand-in terminals and hub (stubs/Terminal), which the README's test command
    /// starts: a serial "PS R" on /dev/ttyUSB0, a LAN "4 R" and a hub with one "8 R".
    /// </summary>
    public class DeviceTests
    {
        /// <summary>
        /// Checks done(value()) up to seconds*10 times, sleeping 100 ms between checks, then
        /// returns a fresh value() that may still fail done, so the caller's assertion reports a
        /// timeout; the default of 10 allows at most 100 sleeps, about ten seconds.
        /// </summary>
        internal static T WaitFor<T>(Func<T> value, Func<T, bool> done, int seconds = 10)
        {
            for (int i = 0; i < seconds * 10 && !done(value()); i++) Thread.Sleep(100);
            return value();
        }

        [Fact]
        public void ConnectionsForm_ListsTheSerialLanAndHubTerminals()
        {
            // Kept so the thread's own context can be put back once the form is closed.
            var context = SynchronizationContext.Current;
            using (var form = new ConnectionsForm(new AppController()))
            {
                // Installed before Show so that the form's awaited work continues through
                // FormContext on this thread.
                SynchronizationContext.SetSynchronizationContext(new FormContext(form));
                form.Show();
                var list = (ListView)form.Controls.Find("listViewScales", true).Single();
                // DoEvents pumps the message queue, which is where callbacks queued by
                // FormContext's BeginInvoke actually run; without it the list would not fill.
                WaitFor(() => { Application.DoEvents(); return list.Items.Count; }, n => n == 3, 60);
                // Sorting by the name column fixes the order whatever order detection finishes in,
                // so items[2] is the "PS R" serial terminal.
                var items = list.Items.Cast<ListViewItem>().OrderBy(x => x.SubItems[1].Text).ToList();
                Assert.Equal(new[] { "4 R", "8 R", "PS R" }, items.Select(x => x.SubItems[1].Text));
                Assert.StartsWith("/dev/ttyUSB0;", items[2].Text);
                Assert.IsType<ASRDisplay>(((IScaleController)items[2].Tag).Display);
                form.Close();
            }
            SynchronizationContext.SetSynchronizationContext(context);
        }

        /// <summary>
        /// Runs the form's continuations on this thread, as its message loop would: Mono's
        /// WindowsFormsSynchronizationContext posts to the thread that used it first, which need
        /// not be the thread that xunit runs this test on.
        /// </summary>
        class FormContext : SynchronizationContext
        {
            readonly Control form;
            public FormContext(Control form) => this.form = form;
            /// <summary>
            /// Only Post is redirected; the callback is queued on the form's thread and runs in the
            /// DoEvents loop of the test.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => form.BeginInvoke(d, state);
        }

        [Fact]
        public void DefaultPortParameters_AreFoundOnTheSerialPort()
        {
            // The confirm call follows detection and must give the port followed by the full
            // serial settings.
            Assert.StartsWith("/dev/ttyUSB0;", DeviceDetect.DetectAndSetDefaultParamsPortCOM());
            Assert.Equal("/dev/ttyUSB0;4800;None;8;One", DeviceDetect.ConfirmAfterSetDefaultParamsPortCOM());
        }

        [Fact]
        public void Detect_GivesNullForAnUnrecognisedString()
        {
            Assert.Null(DeviceDetect.Detect("not a connection", false));
        }

        [Fact]
        public async Task LanTerminal_ShowsItsDisplayTakesKeysAndFactoryAccess()
        {
            var scale = Assert.Single(DeviceDetect.DetectLanDevices());
            Assert.IsType<RScaleController>(scale);
            Assert.IsType<R4Display>(scale.Display);
            scale.KeepConnAlive(true);
            try
            {
                // Any non-zero byte shows that the terminal has sent a screen.
                var shown = WaitFor(() => scale.Display.DisplayState as byte[], x => x.Any(b => b != 0));
                Assert.Contains(shown, b => b != 0);
                scale.PressButton(new Point(193, 260), scale.Display.DefaultSize); // KEY_ZERO, 512
                // Polls until byte 3 holds the first expected digit byte, then compares bytes 3 to
                // 5.
                var digits = WaitFor(() => scale.Display.DisplayState as byte[], x => x[3] == 0xB5);
                Assert.Equal(new byte[] { 0xB5, 0x06, 0xE3 }, digits.Skip(3).Take(3)); // "512"
                // Factory access is switched on and then back off, and each call must report
                // success.
                Assert.True(await scale.ChangeFactoryAccess(true));
                Assert.True(await scale.ChangeFactoryAccess(false));
            }
            finally
            {
                scale.Dispose();
            }
        }

        [Fact]
        public async Task ChangeFactoryAccess_IsFalseWhenTheTerminalIsGone()
        {
            // The test relies on nothing answering on port 1 of the local host, so the call must
            // return false instead of throwing.
            using (var scale = new RScaleController(new R4Display(), new BelvaTecTCP("127.0.0.1:1"), new ScaleInfo()))
            {
                scale.KeepConnAlive(true);
                Assert.False(await scale.ChangeFactoryAccess(true));
            }
        }

        [Fact]
        public async Task HubDevice_ShowsTheDisplayThatTheHubPushes()
        {
            var scale = Assert.Single(DeviceDetect.DetectJalbeRenBOXDevices());
            Assert.IsType<WSScaleController>(scale);
            Assert.EndsWith("/JalbeRenBOX/1", scale.ConnectionString);
            Assert.Equal("8 R", scale.Info.DEVICE_NAME);
            scale.KeepConnAlive(true);
            try
            {
                // Hub displays hold SVG text, not the byte array the LAN terminal uses, so the
                // cast here is to string.
                var svg = WaitFor(() => scale.Display.DisplayState as string, x => x != null);
                Assert.StartsWith("<svg", svg);
                Assert.NotNull(scale.Display.SVGDisplay(200, 60));
                Assert.True(await scale.ChangeFactoryAccess(true));
                // After factory access is switched on, the pushed display is polled until its
                // markup contains FACTORY.
                Assert.Contains("FACTORY", WaitFor(() => scale.Display.DisplayState as string, x => x.Contains("FACTORY")));
                Assert.True(await scale.ChangeFactoryAccess(false));
            }
            finally
            {
                scale.Dispose();
            }
        }
    }
}
