/*
 * Turns a click on the R8 keypad drawing into a bit code for the pressed key or keys, loading the
 * R8 drawings. PressButton scales the click, finds the key path under it and queues its ID through
 * FlashON. While Shift is held, the ID only waits in the queue. The next plain click has GetButton
 * OR every queued ID into one value and starts FlashOFF. Compared with R4, the enum adds KEY_ALIBI
 * and the map swaps K and N.
 */
using JalbeRen.Model.Implementation;
using JalbeRen.Properties;
using Svg;
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace JalbeRen.Model.Implementation
{
    public class R8Display : BaseDisplay
    {
        [Flags]
        enum EButtons : uint
        {
            KEY_NONE = 0x00000000,
            /// <summary>
            /// Single keys take one bit each. Aliases reuse them, and two-key codes OR them, as in
            /// KEY_DOWN = 0x200 | 0x100 = 0x300.
            /// </summary>
            KEY_ESC = 0x00000800,
            KEY_ENTER = 0x00000400,
            KEY_UP = 0x00000200,
            KEY_RIGHT = 0x00000100,
            /// <summary>
            /// Sets bit 0x001 together with the KEY_RIGHT bit 0x100.
            /// </summary>
            KEY_ALIBI = 0x00000101,
            KEY_F = KEY_ESC,
            KEY_PRINT = KEY_ENTER,
            KEY_ZERO = KEY_UP,
            KEY_TARE = KEY_RIGHT,
            KEY_SETUP = KEY_ESC | KEY_ENTER,
            KEY_DOWN = KEY_UP | KEY_RIGHT,
            KEY_BAT = KEY_TARE | KEY_ESC,
            KEY_BRUTTO_NETTO = KEY_TARE | KEY_ENTER,
            KEY_TIME_DATE = KEY_ESC | KEY_UP,
        }

        /// <summary>
        /// Nine rows of eight SVG element IDs; null marks a cell with no element.
        /// </summary>
        public override string[,] Map { get; } = new string[,]
        {
            {"id6A","id6B","id6C","LB","id6F","id6G","id6E","id6D",},
            {"id5A","id5B","id5C","P5","id5F","id5G","id5E","id5D",},
            {"id4A","id4B","id4C","P4","id4F","id4G","id4E","id4D",},
            {"id3A","id3B","id3C","P3","id3F","id3G","id3E","id3D",},
            {"id2A","id2B","id2C","P2","id2F","id2G","id2E","id2D",},
            {"id1A","id1B","id1C","P1","id1F","id1G","id1E","id1D",},
            {"S9" ,"S10","S11","S12","F4","F3","F2","F1",},
            {"F5" ,"T2" ,"BAT","T1","OZ","PROCENT","K","PCS"},
            {null ,"N"  ,"G"  ,"CT",null,null,null,null},
        };

        public override SvgDocument SvgDisplay { get; } = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.R8Display));
        public override SvgDocument SvgElevation { get; } = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.R8Elevation));
        public override SvgDocument SvgDisplayScreenshoot { get; } = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.R8DisplaySnapshoot));
        public override SvgDocument SvgElevationScreenshoot { get; } = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.R8ElevationSnapshot));
        bool shift = false;

        /// <summary>
        /// Only ShiftKey matters here: shift follows upDown, and all other keys are ignored.
        /// </summary>
        public override void KeyboardEvent(int keyValue, bool upDown)
        {
            var key = (Keys)keyValue;
            switch(key)
            {
                case Keys.ShiftKey:
                    shift = upDown;
                    break;
            }
        }

        public override int PressButton(Point clickPoint, Size imageSize)
        {
            try
            {
                // Maps the click from image to DefaultSize coordinates. If the image is shown at
                // half of DefaultSize, (100, 50) maps to (200, 100).
                var X = clickPoint.X * DefaultSize.Width / imageSize.Width;
                var Y = clickPoint.Y * DefaultSize.Height / imageSize.Height;

                // Takes the first path in document order whose bounds hold the point, whose ID
                // starts with KEY and does not end in FRAME.
                SvgPath button = SvgElevation.Descendants().Where(p => { return p is SvgPath && (p as SvgPath).Bounds.Contains(X, Y) && p.ID.StartsWith("KEY") && !p.ID.EndsWith("FRAME"); }).FirstOrDefault() as SvgPath;
                if(button == null)
                    return 0;

                FlashON(button.ID);
                // While Shift is down, 0 is returned and the ID stays queued for the next plain
                // click to combine.
                if (!shift)
                {
                    var bt = (int)GetButton();

                    FlashOFF();
                    return bt;
                }
            }
            catch
            {

            }
            // Also reached after any exception, such as an ID that Enum.Parse cannot match.
            return 0;
        }

        private void FlashON(string id)
        {
            buttonPressed.Enqueue(id);
            ElevationState = SvgElevation;
        }

        private EButtons GetButton()
        {
            var buttons = EButtons.KEY_NONE;

            // Empties the shared queue, ORing each parsed ID into the result and skipping
            // KEY_POWER, which has no EButtons member.
            while (buttonPressed.TryDequeue(out string bt))
            {
                if(bt != "KEY_POWER")
                    buttons |= (EButtons)Enum.Parse(typeof(EButtons), bt);
            }

            return buttons;
        }       

        /// <summary>
        /// Runs detached from PressButton, which has already returned when the delay ends.
        /// </summary>
        private async void FlashOFF()
        {
            await Task.Delay(FlashTime);
            ElevationState = SvgElevation;
        }
    }
}
