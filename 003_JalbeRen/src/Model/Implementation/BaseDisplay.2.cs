using Svg;
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;

namespace JalbeRen.Model.Implementation {
    public abstract class BaseDisplay : IDisplay, INotifyPropertyChanged, IDisposable {
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyChange([CallerMemberName]string name = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public void Dispose() {
        }

        public Size DefaultSize { get; }
        public double Ratio { get; }
        public int FlashTime { get ; } = 200;

        private SvgDocument elevationState;
        private byte[] displayState;
        private readonly object elevationLock = new object();
        private readonly object displayLock = new object();
        protected ConcurrentQueue<string> buttonPressed = new ConcurrentQueue<string>();

        public BaseDisplay() {
            displayState = new byte[Map.GetLength(0)];
            elevationState = SvgElevation;
            DefaultSize = new Size((int)SvgElevation.Width.Value, (int)SvgElevation.Height.Value);
            Ratio = (double)DefaultSize.Width / DefaultSize.Height;
        }

        public object DisplayState {
            get {
                return displayState;
            }

            set {
                if (value is byte[] v && (v.Length != Map.GetLength(0) || v.SequenceEqual(displayState)))
                    return;
                displayState =  value as byte[] ?? new byte[Map.GetLength(0)];
                NotifyChange();
            }
        }
        public object ElevationState {
            get {
                return elevationState;
            }

            protected set {
                if(value is SvgDocument svg) {
                    SvgDocument ev = UpdatedSvgElevation(SvgDocument.FromSvg<SvgDocument>(svg.GetXML()));
                    if (ev.GetXML() != elevationState.GetXML()) {
                        elevationState = ev as SvgDocument;
                        NotifyChange();
                    }
                }
            }
        }
        public Bitmap SVGDisplay(int x, int y) {
            lock (displayLock)
            {
                return GenerateBitmap(x, y, UpdatedSvgDisplay(displayState, SvgDisplay));
            }
        }
        public Bitmap SVGElevation(int x , int y) {
            lock (elevationLock)
            {
                var bm = GenerateBitmap(x, y, ElevationState as SvgDocument);
                return GenerateBitmap(x, y, ElevationState as SvgDocument);
            }
        }

        public byte[] DisplayScreenshoot(object state, int width, int height, EScreenshotFormat format) {
            if (state is byte[] s) {
                SvgDocument sd = SvgDocument.FromSvg<SvgDocument>(SvgDisplayScreenshoot.GetXML());
                width = (int)((width * sd.Width.Value) / DefaultSize.Width);
                height = (int)((height * sd.Height.Value) / DefaultSize.Height);
                return NewImage(width, height, format, UpdatedSvgDisplay(s, UpdatedSvgElevation(sd)));
            }
            else {
                return null;
            }
        }
        public byte[] ElevationScreenshoot(object state, int width, int height, EScreenshotFormat format) {
            if (state is byte[] s) {
                SvgDocument sd = SvgDocument.FromSvg<SvgDocument>(SvgElevationScreenshoot.GetXML());
                return NewImage(width, height,format, UpdatedSvgDisplay(s, UpdatedSvgElevation(sd)));
            }
            else {
                return null;
            }
        }
        public abstract int PressButton(Point clickPoint, Size imageSize);
        public abstract void KeyboardEvent(int keyValue, bool upDown);

        public abstract string[,] Map { get; }//Map[,] for  displayState[], 
        public abstract SvgDocument SvgDisplay { get; }
        public abstract SvgDocument SvgElevation { get; }
        public abstract SvgDocument SvgDisplayScreenshoot { get; }//Display SvgDocument ScreenShoot
        public abstract SvgDocument SvgElevationScreenshoot { get; }//Elevation SvgDocument ScreenShoot

        private SvgDocument UpdatedSvgDisplay(byte[] data, SvgDocument svg) {
            var processed = new byte[data.Length];
            data.CopyTo(processed, 0);
            var dict = new Dictionary<string, bool>();

            int len = Map.GetLength(0);
            for (int i = 0; i < len; i++) {
                int lenx = Map.GetLength(1);
                for (int x = 0; x < lenx; x++) {
                    var m = Map[i,x];
                    if (string.IsNullOrEmpty(m))
                        continue;

                    bool bit = (processed[i] & (1 << x)) != 0;
                    dict[Map[i,x]] = bit;
                }
            }

            foreach(var ss in dict
                .Join(svg.Descendants(), s => s.Key, p => p.ID, (s, p) => (p, s))
                .ToList())
            {
                ss.Item1.Opacity = ss.s.Value ? 1 : 0;
            }
            return svg;
        }

        private SvgDocument UpdatedSvgElevation(SvgDocument svg) {
            if (svg == null)
                return null;

                foreach (var s in buttonPressed.Distinct().ToArray().Join(svg.Descendants(), b => b, p => p.ID, (b, p) => p))
                {
                s.Fill = new SvgColourServer(Color.Maroon);
            }
            return svg;
        }

        private Bitmap GenerateBitmap(int x, int y, SvgDocument svgDoc) {
            Bitmap bitmap = new Bitmap(x, y);
            using (ISvgRenderer svgRederer = SvgRenderer.FromImage(bitmap)) {
                svgRederer.SmoothingMode = SmoothingMode.HighQuality;
                svgRederer.ScaleTransform(bitmap.Width / svgDoc.Width.Value, bitmap.Height / svgDoc.Height.Value, MatrixOrder.Append);
                svgDoc.Draw(svgRederer);
            }

            return bitmap;
        }

        private byte[] NewImage(int width, int height,EScreenshotFormat format, SvgDocument svg) {
            byte[] ss;
            switch (format) {
                case EScreenshotFormat.JPG: {
                    Bitmap bm = GenerateBitmap(width, height, svg);
                    using (MemoryStream stream = new MemoryStream()) {
                        bm.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                        ss = stream.ToArray();
                    }
                }
                break;
                case EScreenshotFormat.PNG: {
                        Bitmap bm = GenerateBitmap(width, height, svg);
                        using (MemoryStream stream = new MemoryStream()) {
                            bm.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                            ss = stream.ToArray();
                        }
                    }
                break;
                default: {
                    ss = Encoding.UTF8.GetBytes(svg.GetXML());
                    break;
                }
            }
            return ss;
        }
    }
}
