/*
 * Keeps the language, the window layout and the current scale's connection string in the
 * program's settings. A new current scale is kept alive and the old one is released; at start the
 * saved connection string is looked up again in the background.
 */
using JalbeRen.IoC;
using JalbeRen.Properties;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace JalbeRen.Controller.Implementation
{
    public class AppController : IAppController
    {
        private IScaleController currentScale;

        public AppController()
        {
            var last = Settings.Default.ConnectionString;
            if (!string.IsNullOrEmpty(last))
                Task.Run(() => DeviceDetect.Detect(last, true)).ContinueWith(t =>
                {
                    if (t.Result != null && CurrentScale == null) CurrentScale = t.Result; else t.Result?.Dispose();
                });
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IScaleController CurrentScale
        {
            get => currentScale;
            set
            {
                if (ReferenceEquals(value, currentScale)) return;
                var old = currentScale;
                currentScale = value;
                old?.Dispose(); // which also ends its keep-alive
                Settings.Default.ConnectionString = value?.ConnectionString;
                value?.KeepConnAlive(true);
                NotifyChange();
            }
        }

        public CultureInfo Language
        {
            get => new CultureInfo(Settings.Default.Language);
            set
            {
                Settings.Default.Language = value.Name;
                NotifyChange();
            }
        }

        public Settings Layout => Settings.Default;

        public bool RestartFlag { get; set; }

        public string VersionInfo => typeof(AppController).Assembly.GetName().Version.ToString(3);

        /// <summary>
        /// Only the key code goes on: Mono's KeyEventArgs.KeyValue also carries the modifier bits.
        /// </summary>
        public void KeyboardEvent(int keyValue, bool upDown) => CurrentScale?.KeyboardEvent(keyValue & (int)Keys.KeyCode, upDown);

        private void NotifyChange([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
