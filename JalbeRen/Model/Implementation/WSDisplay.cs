/*
 * Shows a panel whose whole picture arrives as SVG text instead of state bytes. DisplayState keeps
 * the latest string, and SVGDisplay parses it on each call and stores the result in svgDocument.
 * DefaultSize and Ratio are computed from that field. There is no keypad: clicks return -1,
 * keyboard events are ignored, and elevation calls return null.
 */
using Svg;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace JalbeRen.Model.Implementation
{
    public class WSDisplay : IDisplay, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Starts as an empty document and is replaced on every SVGDisplay call.
        /// </summary>
        SvgDocument svgDocument = new SvgDocument();
        string svg;
        readonly object displayLock = new object();
        public WSDisplay()
        {

        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyChange([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        public void Dispose()
        {
        }
        /// <summary>
        /// A non-positive size falls back to 1, so an empty document gives 1×1 and Ratio 1, which
        /// keeps divisions away from zero.
        /// </summary>
        public Size DefaultSize => new Size(svgDocument?.Width.Value > 0 ? (int)svgDocument.Width.Value : 1,
                                            svgDocument?.Height.Value > 0 ? (int)svgDocument.Height.Value : 1);
        public double Ratio => (double)(DefaultSize.Width > 0 ? DefaultSize.Width : 1) / (DefaultSize.Height > 0 ? DefaultSize.Height : 1);
        public object DisplayState
        {
            get => svg;
            set
            {
                // Only a string that differs from the current one is stored and announced; null
                // and other types are ignored.
                if (value is string s && !s.Equals(svg))
                {
                    svg = s;
                    NotifyChange();
                }
            }
        }
        public object ElevationState => null;
        public Bitmap SVGDisplay(int x, int y)
        {
            lock (displayLock)
            {
                // Returns null until a string has arrived.
                if (!string.IsNullOrEmpty(svg)) 
                    return GenerateBitmap(svgDocument = SvgDocument.FromSvg<SvgDocument>(svg), x, y);
                else 
                    return null;
            }
        }

        public Bitmap SVGElevation(int x, int y) => null;

        public byte[] DisplayScreenshoot(object state, int width, int height, EScreenshotFormat format)
        {
            return null;
        }
        public byte[] ElevationScreenshoot(object state, int width, int height, EScreenshotFormat format)
        {
            if(state is string data)
            {
                // Renders the passed string; the SVG branch returns the XML of the same document.
                var document = SvgDocument.FromSvg<SvgDocument>(data);
                using (Bitmap image = GenerateBitmap(document, width, height))
                switch (format)
                {
                    case EScreenshotFormat.JPG:
                        {
                            using (var strim = new MemoryStream())
                            {
                                image.Save(strim, ImageFormat.Jpeg);
                                return strim.ToArray();
                            }
                        }
                    case EScreenshotFormat.PNG:
                        {
                            using (var strim = new MemoryStream())
                            {
                                image.Save(strim, ImageFormat.Png);
                                return strim.ToArray();
                            }
                        }
                    default:
                        return Encoding.UTF8.GetBytes(document.GetXML());
                }
            }
            return null;
        }
        public void KeyboardEvent(int keyValue, bool upDown)
        {
        }
        /// <summary>
        /// No click maps to a key here, and -1 differs from the 0 that ASRDisplay returns for a
        /// miss.
        /// </summary>
        public int PressButton(Point clickPoint, Size imageSize) => -1;
        private Bitmap GenerateBitmap(SvgDocument svg, int x, int y)
        {
            Bitmap b = new Bitmap(x, y);
            using (var renderer = SvgRenderer.FromImage(b))
            {
                renderer.SmoothingMode = SmoothingMode.HighQuality;
                renderer.ScaleTransform(b.Width / svg.Width.Value, b.Height / svg.Height.Value, MatrixOrder.Append);
                svg.Draw(renderer);
            }
            return b;
        }
    }
}
