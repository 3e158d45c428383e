/*
 * Shows a scale's rendered display in a window, redrawing it when the display state changes, and
 * passes mouse clicks, keys and context-menu commands on to the controller. The form follows a
 * chain of objects: the controller, its current scale, and that scale's display and connection.
 * Each of the four property setters unhooks PropertyChanged from the old object before hooking the
 * new one, so replacing the scale rewires everything beneath it. A loop started on Load draws the
 * picture and then waits on a one-slot semaphore that display-state notifications release, so
 * redraws follow the scale rather than a timer. Window position and size are kept in the
 * controller's layout through data bindings, and the window state is written there by hand.
 */
namespace JalbeRen.View
{
    using DevExpress.XtraSplashScreen;
    using BelvaTec;
    using NLog;
    using JalbeRen.Controller;
    using JalbeRen.Controller.Implementation;
    using JalbeRen.Model;
    using JalbeRen.Properties;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    public partial class MainForm : Form
    {
        #region steering

        /// <summary>
        /// Backing fields for the subscription chain; assign them only through their properties,
        /// which move the PropertyChanged handlers with the reference.
        /// </summary>
        private IAppController _controller;
        private IScaleController _scale;
        private IDisplay _display;
        private IKBConn _connection;
        private Logger log = LogManager.GetCurrentClassLogger();
        #endregion

        #region helpers
        /// <summary>
        /// Cancelled in OnFormClosing, which ends the Refreshing loop, including a semaphore wait
        /// that is still pending.
        /// </summary>
        private CancellationTokenSource refreshingPicture = new CancellationTokenSource();
        /// <summary>
        /// Starts with one free slot out of one, so the loop's first wait passes at once and the
        /// picture is drawn twice in a row at startup; after that each wait blocks until
        /// OnDisplayPropertyChanged releases it.
        /// </summary>
        private SemaphoreSlim refreshingDisplaySemaphore = new SemaphoreSlim(1, 1);
        #endregion

        public MainForm(IAppController ctrl)
        {
            if (ctrl == null)
                throw new ArgumentNullException(nameof(ctrl));
            // Set before InitializeComponent, because ApplyResources reads the current UI culture
            // when it loads the control texts.
            Thread.CurrentThread.CurrentUICulture = ctrl.Language;
            // Also for texts built on behalf of other threads, which carry the culture they started with.
            Resources.Culture = ctrl.Language;
            InitializeComponent();
            // Mono's BindingSource does not follow the DataMember of a parent BindingSource, so the
            // layout source reads the controller itself.
            bindingSourceLayout.DataSource = null;
            // Goes through the property setter, so the form subscribes to the controller and picks
            // up its current scale, display and connection before the layout binding gets its
            // source.
            AppController = ctrl;
            bindingSourceLayout.DataMember = nameof(IAppController.Layout);
            bindingSourceLayout.DataSource = ctrl;
            // Only Location and Size are bound, so the window state is restored here and written
            // back in MainForm_SizeChanged.
            WindowState = AppController.Layout.WindowState;
            // While the window is maximized or minimized, its Location is not the position of the
            // normal window, so the value sent to the layout is replaced with RestoreBounds; the
            // saved position still reopens a normal window.
            DataBindings[nameof(this.Location)].Parse += (s, e) =>
            {
                if (WindowState != FormWindowState.Normal)
                    e.Value = this.RestoreBounds.Location;
            };
            // Same rule for Size.
            DataBindings[nameof(this.Size)].Parse += (s, e) =>
            {
                if (WindowState != FormWindowState.Normal)
                    e.Value = this.RestoreBounds.Size;
            };
            // The designer gave this source only the interface type; from here on it holds the
            // real controller instance.
            bindingSourceApp.DataSource = AppController;            
            saveFileDialogScreenShoot.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // Set last, after the bindings and subscriptions exist.
            MainForm.Instance = this;
        }

        /// <summary>
        /// The controller is expected to report the change through PropertyChanged, which clears
        /// the display and connection here as well.
        /// </summary>
        public void Disconnect()
        {
            AppController.CurrentScale = null;
        }

        public static MainForm Instance { get; private set; }

        /// <summary>
        /// Ctrl+Shift+R on a connected scale opens the factory-access dialog. Action index 0 passes
        /// true to ChangeFactoryAccess and requires the typed password to match a fixed string;
        /// index 1 passes false with no password. The reply decides which message is shown.
        /// </summary>
        protected override async void OnKeyDown(KeyEventArgs e)
        {
            // The base call raises KeyDown, so MainForm_KeyDown has already forwarded this key to
            // the controller before the shortcut is checked.
            base.OnKeyDown(e);
            if (e.Shift
                && e.Control
                && e.KeyCode.ToString() == "R"
                && AppController?.CurrentScale?.Conn?.IsConnected == true)
            {
                using var unlockFactory = new UnlockFactoryView();
                if (unlockFactory.ShowDialog(this) == DialogResult.OK)
                {
                    bool value = unlockFactory.cmbAction.SelectedIndex == 0;
                    if ((unlockFactory.cmbAction.SelectedIndex == 0
                        && unlockFactory.txtPassword.Text == "<factory-password>")
                        || unlockFactory.cmbAction.SelectedIndex == 1)
                    {
                        if (await CurrentScale.ChangeFactoryAccess(value))
                        {
                            MessageBox.Show(Resources.NewSettingsAccepted, Resources.FactorySettings, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else
                        {
                            MessageBox.Show(Resources.ErrorFactorySettings, Resources.FactorySettings, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }
                    else if (unlockFactory.cmbAction.SelectedIndex == 0
                        && unlockFactory.txtPassword.Text != "<factory-password>")
                    {
                        MessageBox.Show(Resources.IncorrectPassword, Resources.FactorySettings, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                // While the dialog was open, the form did not receive the Shift key-up, so the
                // display is sent a Shift release directly.
                CurrentScale.Display?.KeyboardEvent((int)Keys.ShiftKey, false);
            }
        }

        #region event handlers

        /// <summary>
        /// Both layers are rendered at the picture box's client size, so a resize redraws the
        /// background and the picture.
        /// </summary>
        private void MainForm_SizeChanged(object sender, EventArgs e)
        {
            AppController.Layout.WindowState = WindowState;
            RefreshBackgroung();
            RefreshPicture();
        }

        /// <summary>
        /// The display state is captured before the dialog opens, so the image shows the screen as
        /// it was when the item was clicked. Rendering and writing run on a worker thread, and a
        /// failure is only logged.
        /// </summary>
        private void DisplayToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var data = Display?.DisplayState;
            if (saveFileDialogScreenShoot.ShowDialog() == DialogResult.OK)
            {
                // An unknown or missing extension gives SVG, the dialog's default.
                Enum.TryParse(Path.GetExtension(saveFileDialogScreenShoot.FileName).Trim(new char[] { '.' }), true, out EScreenshotFormat format);
                Task.Run(() =>
                {
                    try
                    {
                        File.WriteAllBytes(saveFileDialogScreenShoot.FileName, Display?.DisplayScreenshoot(data, pictureBoxDisplay.ClientSize.Width, pictureBoxDisplay.ClientSize.Height, format));
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex);
                    }
                });
            }
        }

        /// <summary>
        /// Same flow as DisplayToolStripMenuItem_Click, but it renders the elevation layer through
        /// ElevationScreenshoot, still passing the captured display state.
        /// </summary>
        private void DisplayLayoutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var data = Display?.DisplayState;
            if (saveFileDialogScreenShoot.ShowDialog() == DialogResult.OK)
            {
                // An unknown or missing extension gives SVG, the dialog's default.
                Enum.TryParse(Path.GetExtension(saveFileDialogScreenShoot.FileName).Trim(new char[] { '.' }), true, out EScreenshotFormat format);
                Task.Run(() =>
                {
                    try
                    {
                        File.WriteAllBytes(saveFileDialogScreenShoot.FileName, Display?.ElevationScreenshoot(data, pictureBoxDisplay.ClientSize.Width, pictureBoxDisplay.ClientSize.Height, format));
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex);
                    }
                });
            }
        }

        /// <summary>
        /// The new width is the height times Ratio, truncated: with Ratio 2.0 and a client height
        /// of 300 the client becomes 600 wide. With no display the ratio is 1, which gives a
        /// square.
        /// </summary>
        private void ScaleWidthToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ClientSize = new Size((int)(ClientSize.Height * (Display?.Ratio ?? 1.0)), ClientSize.Height);
        }

        /// <summary>
        /// The new height is the width divided by Ratio, truncated: a width of 601 with Ratio 2.0
        /// gives a height of 300.
        /// </summary>
        private void ScaleHeightToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ClientSize = new Size(ClientSize.Width, (int)(ClientSize.Width / (Display?.Ratio ?? 1.0)));
        }

        /// <summary>
        /// With no display the size stays as it is.
        /// </summary>
        private void DefaultSizeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ClientSize = Display?.DefaultSize ?? ClientSize;
        }

        /// <summary>
        /// The new culture only reaches the texts in a newly built form, since the constructor
        /// applies it before the controls are created; the flag and language are stored on the
        /// controller before Close.
        /// </summary>
        private void PolishToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AppController.RestartFlag = true;
            AppController.Language = new CultureInfo("pl");
            Close();
        }

        /// <summary>
        /// Same as PolishToolStripMenuItem_Click, with English.
        /// </summary>
        private void EnglishToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AppController.RestartFlag = true;
            AppController.Language = new CultureInfo("en");
            Close();
        }

        private void DisconnectToolStripMenuItem_Click(object sender, EventArgs e) => AppController.CurrentScale = null;

        /// <summary>
        /// Only an OK result replaces the current scale with the dialog's selection; the dialog is
        /// disposed in either case.
        /// </summary>
        private void ConnectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var cf = new ConnectionsForm(AppController) { Owner = this })
            {
                if (cf.ShowDialog() == DialogResult.OK)
                    AppController.CurrentScale = cf.Selected;
            }
        }

        /// <summary>
        /// Only left clicks are passed on, together with the client size the picture was drawn at.
        /// </summary>
        private void PictureBoxDisplay_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                CurrentScale?.PressButton(e.Location, pictureBoxDisplay.ClientSize);
            }
        }

        /// <summary>
        /// KeyPreview is set, so the form sees keys before its child controls and every press and
        /// release reaches the controller.
        /// </summary>
        private void MainForm_KeyDown(object sender, KeyEventArgs e) => AppController.KeyboardEvent(e.KeyValue, true);

        private void MainForm_KeyUp(object sender, KeyEventArgs e) => AppController.KeyboardEvent(e.KeyValue, false);

        /// <summary>
        /// The wait form appears only when no scale is current. The first DisplayState notification
        /// closes it, or otherwise it closes after ten seconds. Refreshing is not awaited, so Load
        /// returns while the loop continues on the UI thread.
        /// </summary>
        private async void MainForm_Load(object sender, EventArgs e)
        {
            if (CurrentScale == null)
                splashScreenManager1.ShowWaitForm();
            // The title of a scale that was current before the window had a handle.
            OnConnectionPropertyChanged(Connection, new PropertyChangedEventArgs(nameof(IKBConn.IsConnected)));
            Refreshing();
            await Task.Delay(TimeSpan.FromSeconds(10));
            if (splashScreenManager1.IsSplashFormVisible)
                splashScreenManager1.CloseWaitForm();
        }

        #endregion

        /// <summary>
        /// Cancelling ends the loop's pending wait with OperationCanceledException, which the loop
        /// swallows.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            refreshingPicture?.Cancel();
            base.OnFormClosing(e);
        }

        /// <summary>
        /// If RefreshPicture throws, the finally block still waits on the semaphore; then the
        /// exception leaves the loop and is logged, which ends the redraws. Cancellation ends the
        /// loop without logging anything.
        /// </summary>
        private async void Refreshing()
        {
            try
            {
                while (!refreshingPicture.IsCancellationRequested)
                {
                    try
                    {
                        RefreshPicture();
                    }
                    finally
                    {
                        await refreshingDisplaySemaphore.WaitAsync(refreshingPicture.Token);
                    }
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Skipped while minimized; MainForm_SizeChanged redraws when the window is restored.
        /// </summary>
        private void RefreshPicture()
        {
            if (WindowState != FormWindowState.Minimized)
                pictureBoxDisplay.Image = Display?.SVGDisplay(pictureBoxDisplay.ClientSize.Width, pictureBoxDisplay.ClientSize.Height);
        }

        /// <summary>
        /// With no display, or when SVGElevation returns null, the background falls back to the
        /// Resources.JalbeRen image.
        /// </summary>
        private void RefreshBackgroung()
        {
            pictureBoxDisplay.BackgroundImage = Display?.SVGElevation(pictureBoxDisplay.ClientSize.Width, pictureBoxDisplay.ClientSize.Height) ?? Resources.JalbeRen;
        }

        #region dependency

        /// <summary>
        /// A null controller also clears the scale, and through the scale setter the display and
        /// connection.
        /// </summary>
        private IAppController AppController
        {
            get => _controller;
            set
            {
                if (ReferenceEquals(value, _controller)) return;
                if (_controller != null)
                    _controller.PropertyChanged -= OnControllerPropertyChanged;
                _controller = value;
                if (_controller != null)
                {
                    _controller.PropertyChanged += OnControllerPropertyChanged;
                    CurrentScale = _controller.CurrentScale;
                }
                else
                    CurrentScale = null;
            }
        }

        /// <summary>
        /// Setting a scale pulls in its Display and Conn; their setters refresh the picture, the
        /// background and the title.
        /// </summary>
        private IScaleController CurrentScale
        {
            get => _scale;
            set
            {
                if (ReferenceEquals(value, _scale)) return;
                if (_scale != null)
                    _scale.PropertyChanged -= OnScalePropertyChanged;
                _scale = value;
                if (_scale != null)
                {
                    _scale.PropertyChanged += OnScalePropertyChanged;
                    Display = _scale.Display;
                    Connection = _scale.Conn;
                }
                else
                {
                    Display = null;
                    Connection = null;
                }
            }
        }

        /// <summary>
        /// Both state notifications are raised by hand even when the new display is null. This
        /// releases the redraw loop, which then clears the picture, and resets the background to
        /// the fallback image.
        /// </summary>
        private IDisplay Display
        {
            get => _display;
            set
            {
                if (ReferenceEquals(value, _display)) return;
                if (_display != null)
                    _display.PropertyChanged -= OnDisplayPropertyChanged;
                _display = value;
                if (_display != null)
                    _display.PropertyChanged += OnDisplayPropertyChanged;
                OnDisplayPropertyChanged(_display, new PropertyChangedEventArgs(nameof(IDisplay.DisplayState)));
                OnDisplayPropertyChanged(_display, new PropertyChangedEventArgs(nameof(IDisplay.ElevationState)));
            }
        }

        private IKBConn Connection
        {
            get => _connection;
            set
            {
                if (ReferenceEquals(value, _connection)) return;
                if (_connection != null)
                    _connection.PropertyChanged -= OnConnectionPropertyChanged;
                _connection = value;
                if (_connection != null)
                    _connection.PropertyChanged += OnConnectionPropertyChanged;
                // This synthetic notification makes the title show the state of the new connection
                // at once.
                OnConnectionPropertyChanged(_connection, new PropertyChangedEventArgs(nameof(IKBConn.IsConnected)));
            }
        }

        /// <summary>
        /// Only CurrentScale is handled; the display screenshot item is disabled while the scale is
        /// a WSScaleController.
        /// </summary>
        private void OnControllerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IAppController.CurrentScale):
                    CurrentScale = (sender as IAppController)?.CurrentScale;
                    displayToolStripMenuItem.Enabled = !(CurrentScale is WSScaleController);
                    break;
            }
        }

        /// <summary>
        /// Keeps Display and Connection in step when the current scale replaces its own objects.
        /// </summary>
        private void OnScalePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IScaleController.Display):
                    Display = (sender as IScaleController)?.Display;
                    break;
                case nameof(IScaleController.Conn):
                    Connection = (sender as IScaleController)?.Conn;
                    break;
            }
        }

        private void OnDisplayPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IDisplay.DisplayState):
                    if (splashScreenManager1.IsSplashFormVisible)
                        splashScreenManager1.CloseWaitForm();
                    // Releasing only when the count is zero keeps it within the maximum of one,
                    // where Release would throw SemaphoreFullException; a burst of notifications
                    // therefore causes at most one extra redraw.
                    if (refreshingDisplaySemaphore.CurrentCount == 0)
                        refreshingDisplaySemaphore.Release();
                    break;
                case nameof(IDisplay.ElevationState):
                    RefreshBackgroung();
                    break;
            }
        }

        private void OnConnectionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ((e.PropertyName == nameof(IKBConn.ConnectionString)
                || e.PropertyName == nameof(IKBConn.IsConnected))
                && sender is IKBConn conn)
            {
                // Connections can notify from other threads, so the title is set through Invoke.
                // Any exception, such as Invoke being called before the window has a handle, is
                // swallowed; that is why Load raises this notification again.
                try
                {
                    Invoke(new Action(() =>
                    {
                        // A connection no longer current, whose notification waited here for this
                        // thread, leaves the title to the current one.
                        if (Connection != null && conn != Connection) return;
                        // The title is the product name, the version, a connected or not-connected
                        // text, and then the connection string; an empty connection string adds
                        // nothing.
                        Text = Application.ProductName
                            + " - v." + AppController.VersionInfo
                            + (conn == null ? string.Empty : (conn.IsConnected ? Resources.ConnectedTo : Resources.NotConnectedTo)) + (string.IsNullOrEmpty(conn?.ConnectionString) ? string.Empty : conn.ConnectionString);
                    }));
                }
                catch { }
            }
        }
        #endregion
    }
}
