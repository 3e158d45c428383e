/*
 * Defines the screenshot formats and the contract that any scale's display must meet. That
 * contract covers a default size, a ratio for same-size screenshots, display and elevation states,
 * bitmaps produced from two integer arguments, and encoded screenshots of a given state at a
 * chosen width, height and format. It also forwards clicks and keys. The contract raises
 * property-change notifications and is disposable, so holders can watch it and must release it.
 */
using System;
using System.Drawing;
using System.Linq;
using Newtonsoft.Json;
using NLog;

namespace JalbeRen.Model
{
    /// <summary>
    /// Screenshoot formats from SVG.
    /// </summary>
    public enum EScreenshotFormat
    {
        /// <summary>
        /// The s v g.
        /// </summary>
        SVG,
        /// <summary>
        /// The j p g.
        /// </summary>
        JPG,
        /// <summary>
        /// The p n g.
        /// </summary>
        PNG
    }

    /// <summary>
    /// Interface IDisplay Scale and custom display interface,
    /// where we hide scale info, and keep only universal properties
    /// and methods that any scale should have.
    /// </summary>
    public interface IDisplay : System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The default size for display.
        /// </summary>
        /// <value>The size of the default.</value>
        Size DefaultSize { get; }

        /// <summary>
        /// The coefficient, according which we make the same size screenshots.
        /// </summary>
        /// <value>The ratio.</value>
        double Ratio { get; }

        /// <summary>
        /// The default display state.
        /// </summary>
        /// <value>The display state.</value>
        object DisplayState { get; set; }
        /// <summary>
        /// Unlike DisplayState, this has no setter, so code that holds only this interface can read
        /// the elevation state but cannot replace it.
        /// </summary>
        object ElevationState { get; }

        Bitmap SVGDisplay(int x, int y);
        Bitmap SVGElevation(int x, int y);
 

        /// <summary>
        /// Display's screenshot SVG with certain state
        /// Return image in choosen format.
        /// </summary>
        /// <returns>Image in choosen format.</returns>
        /// <param name="state">State.</param>
        byte[] DisplayScreenshoot(object state, int width, int height, EScreenshotFormat format);
        /// <summary>
        /// Elevation's screenshot SVG with certain state
        /// Return image in choosen format.
        /// </summary>
        /// <returns>Image in choosen format.</returns>
        /// <param name="state">State.</param>
        byte[] ElevationScreenshoot(object state, int width, int height, EScreenshotFormat format);

        /// <summary>
        /// The click point comes together with the size of the image it was made on. This returns
        /// an int, while the controller's PressButton with the same parameters returns nothing.
        /// </summary>
        int PressButton(System.Drawing.Point clickPoint, System.Drawing.Size imageSize);
        void KeyboardEvent(int keyValue, bool upDown);
    }

}
