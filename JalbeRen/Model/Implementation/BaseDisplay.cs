/*
 * Shared engine for SVG-based device panels: a subclass supplies the bit map and four SVG
 * templates, and this class turns state bytes and pressed keys into pictures. DisplayState holds
 * the segment bytes. ElevationState holds a keypad document rebuilt from the template with every
 * queued key painted maroon. Both raise PropertyChanged only on a real change. Live bitmaps are
 * rendered under separate locks, while screenshots use fresh copies of the screenshot templates
 * and return JPG, PNG or SVG bytes.
 */
using NLog;
using Svg;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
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
    public abstract class BaseDisplay : IDisplay, INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyChange([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        public void Dispose()
        {
        }
        public Size DefaultSize { get; }
        public double Ratio { get; }
        private byte[] displayState;
        /// <summary>
        /// A byte array is kept only if its length equals Map's row count and its content differs
        /// from the current state; any other array is dropped silently. A non-array value,
        /// including null, resets the state to all zeros and always notifies.
        /// </summary>
        public object DisplayState
        {
            get => displayState;
            set
            {
                if (value is byte[] data)
                {
                    if (data.Length == Map.GetLength(0) && !data.SequenceEqual(displayState))
                    {
                        displayState = data;
                        NotifyChange();
                    }
                }
                else
                {
                    displayState = value as byte[] ?? new byte[Map.GetLength(0)];
                    NotifyChange();
                }
            }
        }
        SvgDocument elevationState;
        public object ElevationState
        {
            get => elevationState;
            protected set
            {
                if (value is SvgDocument svg)
                {
                    // Parses a new document from the template's XML so that maroon fills land on
                    // the copy. Comparing the XML means identical updates raise no event.
                    var copyDocument = UpdatedSvgElevation(SvgDocument.FromSvg<SvgDocument>(svg.GetXML()));
                    if(copyDocument.GetXML() != elevationState.GetXML())
                    {
                        elevationState = copyDocument;
                        NotifyChange();
                    }
                }
            }
        }

        /// <summary>
        /// UpdatedSvgDisplay writes opacities straight into the shared SvgDisplay template, hence
        /// the lock. Every mapped element is rewritten on each call, so no earlier state carries
        /// over.
        /// </summary>
        public Bitmap SVGDisplay(int x, int y)
        {
            lock (displayLock)
            {
                return GenerateBitmap(x, y, UpdatedSvgDisplay(displayState, SvgDisplay));
            }
        }
        
        public Bitmap SVGElevation(int x, int y)
        {
            lock (elevationLock)
            {
                return GenerateBitmap(x, y, ElevationState as SvgDocument);
            }
        }
        
        public byte[] DisplayScreenshoot(object state, int width, int height, EScreenshotFormat format)
        {
            if (state is byte[] data)
            {
                var svg = SvgDocument.FromSvg<SvgDocument>(SvgDisplayScreenshoot.GetXML());
                // Output size scales by the screenshot template's size relative to DefaultSize. A
                // template width of 1000, a DefaultSize width of 800 and a requested width of 400
                // give 500.
                width = (int)(width * svg.Width.Value / DefaultSize.Width);
                height = (int)(height * svg.Height.Value / DefaultSize.Height);
                return NewImage(width, height, format, UpdatedSvgDisplay(data, UpdatedSvgElevation(svg)));
            }
            else return null;
        }
        
        public byte[] ElevationScreenshoot(object state, int width, int height, EScreenshotFormat format)
        {
            if (state is byte[] data)
            {
                var svg = SvgDocument.FromSvg<SvgDocument>(SvgElevationScreenshoot.GetXML());
                // Unlike DisplayScreenshoot, the requested size is used unchanged. Pressed keys
                // and segment bits are both applied to the same copy.
                return NewImage(width, height, format, UpdatedSvgDisplay(data, UpdatedSvgElevation(svg)));
            }
            else return null;
        }
        public abstract int PressButton(Point clickPoint, Size imageSize);
        public abstract void KeyboardEvent(int keyValue, bool upDown);
        public int FlashTime { get; } = 200;
        /// <summary>
        /// Subclasses fill and drain this queue, and UpdatedSvgElevation reads it, so its contents
        /// decide which keys are drawn highlighted.
        /// </summary>
        protected ConcurrentQueue<string> buttonPressed = new ConcurrentQueue<string>();
        public abstract string[,] Map { get; }
        public abstract Svg.SvgDocument SvgDisplay { get; }
        public abstract Svg.SvgDocument SvgElevation { get; }
        public abstract Svg.SvgDocument SvgDisplayScreenshoot { get; }
        public abstract Svg.SvgDocument SvgElevationScreenshoot { get; }
        private readonly object elevationLock = new object();
        private readonly object displayLock = new object();

        /// <summary>
        /// Subclasses that set Map and SvgElevation through property initializers have them ready
        /// here, because those initializers run before this body.
        /// </summary>
        public BaseDisplay()
        {
            displayState = new byte[Map.GetLength(0)];
            elevationState = SvgElevation;
            DefaultSize = new Size((int)SvgElevation.Width.Value, (int)SvgElevation.Height.Value);
            Ratio = (double)DefaultSize.Width / DefaultSize.Height;
        }

        private SvgDocument UpdatedSvgDisplay(byte[] data, SvgDocument svg)
        {
            // data is indexed by Map row, so an array shorter than Map throws, and extra bytes are
            // ignored.
            Dictionary<string, bool> d = new Dictionary<string, bool>();
            for (int i = 0; i < Map.GetLength(0); i++)
                for (int j = 0; j < Map.GetLength(1); j++)
                {
                    var item = Map[i, j];
                    if (!string.IsNullOrEmpty(item))
                        d[item] = ((data[i] & (1 << j)) != 0);
                }
            // Only elements whose ID appears in Map are touched, each getting opacity 1 or 0. If
            // an ID appears twice in Map, the later cell wins.
            foreach (var (p, s) in svg.Descendants().Join(d, p => p.ID, s => s.Key, (p, s) => (p, s)).ToList())
            {
                p.Opacity = s.Value ? 1f : 0f;
            }
            return svg;
        }
        private SvgDocument UpdatedSvgElevation(SvgDocument svg)
        {
            if (svg == null) return null;
            // Elements that are not queued keep the template's fill, because callers pass fresh
            // copies.
            foreach (var p in svg.Descendants().Join(buttonPressed.Distinct().ToArray(), p => p.ID, b => b, (p, b) => p))
                p.Fill = new SvgColourServer(Color.Maroon);
            return svg;
        }

        private Bitmap GenerateBitmap(int x, int y, SvgDocument svgDoc)
        {
            Bitmap b = new Bitmap(x, y);

            using (var renderer = SvgRenderer.FromImage(b))
            {
                renderer.SmoothingMode = SmoothingMode.HighQuality;
                // Stretches the document to fill the bitmap, and width and height scale
                // independently. A document 400 wide drawn into a bitmap 800 wide gets an x scale
                // of 2.
                renderer.ScaleTransform(b.Width / svgDoc.Width.Value, b.Height / svgDoc.Height.Value, MatrixOrder.Append);
                svgDoc.Draw(renderer);
            }
            return b;
        }
        private byte[] NewImage(int width, int height, EScreenshotFormat format, SvgDocument svg)
        {
            switch (format)
            {
                case EScreenshotFormat.JPG:
                    {
                        using (Bitmap image = GenerateBitmap(width, height, svg))
                        using (var strim = new MemoryStream())
                        {
                            image.Save(strim, ImageFormat.Jpeg);
                            return strim.ToArray();
                        }
                    }
                case EScreenshotFormat.PNG:
                    {
                        using (Bitmap image = GenerateBitmap(width, height, svg))
                        using (var strim = new MemoryStream())
                        {
                            image.Save(strim, ImageFormat.Png);
                            return strim.ToArray();
                        }
                    }
                // Any format other than JPG or PNG returns the document's XML as UTF-8, and width
                // and height are ignored.
                default:
                    return Encoding.UTF8.GetBytes(svg.GetXML());
            }
        }

    }
}
