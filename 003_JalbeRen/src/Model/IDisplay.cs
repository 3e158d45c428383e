using System;
using System.ComponentModel;
using System.Drawing;

namespace JalbeRen.Model
{
    public interface IDisplay : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Default size.
        /// </summary>
        Size DefaultSize { get; }

        /// <summary>
        /// Width / Height.
        /// </summary>
        double Ratio { get; }

        /// <summary>
        /// State of the model as a TNode.
        /// </summary>
        object DisplayState { get; set; }

        /// <summary>
        /// State of the elevation model as a TNode.
        /// </summary>
        object ElevationState { get; }

        /// <summary>
        /// Returns a SVG image of the top of the panel, according to the informed size.
        /// </summary>
        Bitmap SVGDisplay(int x, int y);

        /// <summary>
        /// Returns a SVG image of the front of the panel, according to the informed size.
        /// </summary>
        Bitmap SVGElevation(int x, int y);

        /// <summary>
        /// Returns a screenshoot of the display.
        /// </summary>
        byte[] DisplayScreenshoot(object state, int width, int height, EScreenshotFormat format);

        /// <summary>
        /// Returns a screenshoot of the elevation.
        /// </summary>
        byte[] ElevationScreenshoot(object state, int width, int height, EScreenshotFormat format);

        /// <summary>
        /// Returns whether the click event was success or not.
        /// </summary>
        int PressButton(Point clickPoint, Size imageSize);

        void KeyboardEvent(int keyValue, bool upDown);
    }
}
