/*
 * Contract of the application controller: the current scale, the language and window layout kept
 * in the settings, the restart request of a language change and the version shown in the title.
 */
using System.ComponentModel;
using System.Globalization;

namespace JalbeRen.Controller
{
    public interface IAppController : INotifyPropertyChanged
    {
        IScaleController CurrentScale { get; set; }

        CultureInfo Language { get; set; }

        /// <summary>
        /// WindowLocation, WindowSize and WindowState of the main window.
        /// </summary>
        Properties.Settings Layout { get; }

        bool RestartFlag { get; set; }

        string VersionInfo { get; }

        void KeyboardEvent(int keyValue, bool upDown);
    }
}
