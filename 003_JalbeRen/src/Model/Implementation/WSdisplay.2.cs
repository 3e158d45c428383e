using Svg;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.CompilerServices;

namespace JalbeRen.Model.Implementation {
    public class WSDisplay : IDisplay, INotifyPropertyChanged, IDisposable {

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyChange([CallerMemberName]string name = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public void Dispose() {
        }
               
        private SvgDocument Svg = new SvgDocument();
        private string svg;
        
        public Size DefaultSize => new Size(Svg is null || Svg.Width.Value <= 0f ? 1 : ((int)Svg.Width.Value), Svg is null || Svg.Height.Value <= 0f ? 1 : ((int)Svg.Height.Value));
        public double Ratio => (double)(DefaultSize.Width > 0 ? DefaultSize.Width : 1) / (double)(DefaultSize.Height > 0 ? DefaultSize.Height : 1);

        private readonly object displayLock = new object();

        public object DisplayState {
            get {
                return svg;
            }

            set {
                if(value is string v && !v.Equals(svg)) {
                    svg = v;
                    NotifyChange();
                }
            }
        }

        public object ElevationState => null;

        public Bitmap SVGDisplay(int x, int y) {
            lock (displayLock) {
                if (!string.IsNullOrEmpty(svg)) {
                    var doc = SvgDocument.FromSvg<SvgDocument>(svg);
                    Svg = doc;
                    return GenerateBitmap(doc, x, y);
                }
                else
                    return null;
            }

        }

        public Bitmap SVGElevation(int x, int y) {
            return null;
        }

        public byte[] DisplayScreenshoot(object state, int width, int height, EScreenshotFormat format) {
            return null;
        }

        public byte[] ElevationScreenshoot(object state, int width, int height, EScreenshotFormat format) {
            if(state is string s) {
                Bitmap bm = GenerateBitmap(SvgDocument.FromSvg<SvgDocument>(s), width, height);
                switch (format) {
                    case EScreenshotFormat.JPG: {
                        using (MemoryStream stream = new MemoryStream()) {
                            bm.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                            return stream.ToArray();
                        }
                    }
                    case EScreenshotFormat.PNG: {
                        using (MemoryStream stream = new MemoryStream()) {
                            bm.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                            return stream.ToArray();
                        }
                    }
                    default: {
                        return System.Text.Encoding.UTF8.GetBytes(Svg.GetXML());
                    }
                }
            }
            else
                return null;
        }

        public void KeyboardEvent(int keyValue, bool upDown) {
            return;           
        }

        public int PressButton(Point clickPoint, Size imageSize) {
            return -1;
        }
        private Bitmap GenerateBitmap(SvgDocument svg, int x, int y) {
            Bitmap bitmap = new Bitmap(x, y);
            using (ISvgRenderer svgRederer = SvgRenderer.FromImage(bitmap)) {
                svgRederer.SmoothingMode = SmoothingMode.HighQuality;
                svgRederer.ScaleTransform(bitmap.Width / svg.Width.Value, bitmap.Height / svg.Height.Value, MatrixOrder.Append);
                svg.Draw(svgRederer);
            }
            return bitmap;
        }
    }
}
