/*
 * Tests for AppController and MainForm. They check that the language and window size survive a
 * save and reload of Settings.Default, and that key events reach the current scale's display. They
 * also check that the form's menu and title follow the controller's language and CurrentScale,
 * including when CurrentScale is set from the window's own thread or the connection comes up on a
 * pool thread. Tests that change the language or the current scale set them back to English and
 * null before returning, because a fresh AppController reads its language from the shared
 * settings.
 */
using BelvaTec;
using JalbeRen.Controller;
using JalbeRen.Controller.Implementation;
using JalbeRen.IoC;
using JalbeRen.Model.Implementation;
using JalbeRen.Properties;
using JalbeRen.View;
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace JalbeRen.Tests
{
    public class AppTests
    {
        [Fact]
        public void AppController_KeepsLanguageAndLayoutInTheSettings()
        {
            var controller = new AppController { Language = new CultureInfo("pl") };
            controller.Layout.WindowSize = new Size(640, 400);
            // Saving and then reloading makes the fresh controllers below read the stored values,
            // not state held by this instance.
            Settings.Default.Save();
            Settings.Default.Reload();
            // A new controller has no value of its own, so "pl" here can only come from the
            // settings.
            Assert.Equal("pl", new AppController().Language.Name);
            Assert.Equal(new Size(640, 400), new AppController().Layout.WindowSize);
            // Storing English again keeps later tests and runs from starting in Polish.
            controller.Language = new CultureInfo("en");
            Settings.Default.Save();
        }

        /// <summary>
        /// The TCP connection points at port 1 on loopback, where no device is expected to answer.
        /// The tests therefore get a display to press on without a scale attached.
        /// </summary>
        static RScaleController OfflineScale() => new RScaleController(new ASRDisplay(), new BelvaTecTCP("127.0.0.1:1"), new ScaleInfo());

        [Fact]
        public void AppController_PassesKeysWithoutModifierBitsToTheCurrentScale()
        {
            var controller = new AppController { CurrentScale = OfflineScale() };
            var display = controller.CurrentScale.Display;
            var F1 = new Point(610, 295);
            // The key code carries the Shift modifier bit along with ShiftKey. While this press is
            // in effect, a press at F1 is expected to yield 0.
            controller.KeyboardEvent((int)(Keys.ShiftKey | Keys.Shift), true);
            Assert.Equal(0, display.PressButton(F1, display.DefaultSize));
            controller.KeyboardEvent((int)Keys.ShiftKey, false);
            // With ShiftKey released, the same press at F1 yields 0x008000.
            Assert.Equal(0x008000, display.PressButton(F1, display.DefaultSize));
            // Clearing CurrentScale lets the offline connection go before the next test.
            controller.CurrentScale = null;
        }

        [Fact]
        public void MainForm_OpensInTheControllersLanguageWithAScaleCurrent()
        {
            var controller = new AppController { Language = new CultureInfo("pl"), CurrentScale = OfflineScale() };
            // Setting the controller's language can change this thread's UI culture, so the
            // culture is restored in the finally block.
            var culture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                using (var form = new MainForm(controller))
                {
                    form.Show();
                    // DoEvents processes the messages that Show queued before the menu is read.
                    Application.DoEvents();
                    var items = form.ContextMenuStrip.Items.Cast<ToolStripMenuItem>().ToList();
                    Assert.Equal(new[] { "Przywróć proporcje", "Zrzut ekranu", "Język", "Połączenie" }, items.Select(x => x.Text));
                    // The fourth item, Connection, lists Disconnect before Connect.
                    Assert.Equal(new[] { "Rozłącz", "Połącz" }, items[3].DropDownItems.Cast<ToolStripItem>().Select(x => x.Text));
                    form.Close();
                }
            }
            finally
            {
                controller.Language = new CultureInfo("en");
                controller.CurrentScale = null;
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }

        [Fact]
        public async Task MainForm_TitleFollowsTheCurrentScaleAndTheHubDeviceDisconnects()
        {
            // Each found on a thread of its own, as the program finds them: the serial terminal as a
            // last connection is found again at start, the others by ConnectionsForm's searches.
            var serial = Task.Factory.StartNew(() => DeviceDetect.Detect("/dev/ttyUSB0;2400;None;8;One", true), TaskCreationOptions.LongRunning);
            // The LAN and hub searches run alongside the serial one, each on a long-running
            // thread.
            var lan = Task.Factory.StartNew(DeviceDetect.DetectLanDevices, TaskCreationOptions.LongRunning);
            var hub = Task.Factory.StartNew(DeviceDetect.DetectJalbeRenBOXDevices, TaskCreationOptions.LongRunning);
            var controller = new AppController();
            MainForm form = null;
            var shown = new TaskCompletionSource<bool>();
            // The window's own thread and message loop, as Program.Main runs it.
            var thread = new Thread(() =>
            {
                form = new MainForm(controller);
                // Shown tells the test that the message loop runs and the handle exists, which
                // BeginInvoke in MakeCurrent needs.
                form.Shown += (s, e) => shown.SetResult(true);
                Application.Run(form);
            }) { IsBackground = true };
            // WinForms needs a single-threaded apartment on the thread that runs the form.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // WhenAny returns whichever task ends first, so this is true only when the task
            // finishes within 10 seconds.
            async Task<bool> Within(Task task) => await Task.WhenAny(task, Task.Delay(TimeSpan.FromSeconds(10))) == task;
            // As Connection > Connect and > Disconnect set it, on the window's thread.
            Task MakeCurrent(IScaleController scale) => Task.Factory.FromAsync(form.BeginInvoke(new Action(() => controller.CurrentScale = scale)), form.EndInvoke);
            async Task<string> Title(string end)
            {
                // Polls for up to 100 × 100 ms = 10 s. On timeout the current title is still
                // returned, so the assertion that follows shows what it actually was.
                for (int i = 0; i < 100 && !form.Text.EndsWith(end); i++) await Task.Delay(100);
                return form.Text;
            }
            Assert.True(await Within(shown.Task));
            try
            {
                Assert.True(await Within(MakeCurrent(await serial)));
                Assert.EndsWith(" - connected to /dev/ttyUSB0;2400;None;8;One", await Title(" - connected to /dev/ttyUSB0;2400;None;8;One"));
                // The serial connection, released meanwhile, leaves the title to the LAN terminal.
                var terminal = Assert.Single(await lan);
                Assert.True(await Within(MakeCurrent(terminal)));
                // The title must first switch to the LAN terminal. One second later it must still
                // name that terminal, not the serial line that was released meanwhile.
                await Title(" - connected to " + terminal.ConnectionString);
                await Task.Delay(1000);
                Assert.EndsWith(" - connected to " + terminal.ConnectionString, form.Text);
                var device = Assert.Single(await hub);
                Assert.True(await Within(MakeCurrent(device)));
                Assert.EndsWith(" - connected to " + device.ConnectionString, await Title(" - connected to " + device.ConnectionString));
                Assert.True(await Within(MakeCurrent(null)));
                // Clearing CurrentScale keeps the last connection string in the title but marks it
                // as not connected.
                Assert.EndsWith(" - not connected to " + device.ConnectionString, await Title(" - not connected to " + device.ConnectionString));
            }
            finally
            {
                // Close has to run on the window's thread; it ends Application.Run so the join can
                // finish.
                form.BeginInvoke(new Action(form.Close));
                thread.Join(TimeSpan.FromSeconds(10));
                controller.CurrentScale = null;
            }
        }

        [Fact]
        public void MainForm_TitleIsInTheChosenLanguageWhenAPoolThreadConnects()
        {
            var culture = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");
            // Binding to port 0 gets a free port from the system; stopping right away leaves that
            // port with nothing listening.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The keep-alive loop starts while the thread is English and keeps failing to connect.
            var controller = new AppController { Language = new CultureInfo("pl") };
            // The scale is made current while the thread is still English, so its connection
            // attempts begin before the form exists.
            controller.CurrentScale = new RScaleController(new ASRDisplay(), new BelvaTecTCP($"127.0.0.1:{port}"), new ScaleInfo());
            try
            {
                using (var form = new MainForm(controller))
                {
                    form.Show();
                    Application.DoEvents();
                    // A listener on the same port now lets the keep-alive connect, and that
                    // connection happens off the UI thread.
                    listener = new TcpListener(IPAddress.Loopback, port);
                    listener.Start();
                    // DoEvents pumps the form's messages between polls. The wait ends once the
                    // title names the address without the Polish "not connected" text.
                    var title = DeviceTests.WaitFor(() => { Application.DoEvents(); return form.Text; }, x => x.Contains("127.0.0.1") && !x.Contains("brak połączenia"));
                    Assert.Contains(" - połączono z 127.0.0.1:", title);
                    form.Close();
                }
            }
            finally
            {
                controller.Language = new CultureInfo("en");
                controller.CurrentScale = null;
                listener.Stop();
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }
    }
}
