/*
 * Maps a segment display and keypad onto SVG element IDs for one device model. Map ties each state
 * byte and each bit in it to a display element, and the base class uses that to show or hide
 * elements. A click on the keypad image is scaled to SVG coordinates, matched to a key's
 * background path, queued so the key is highlighted, and then turned into a flag value. While the
 * shift flag is set, clicked keys stay queued and are combined into one value on the next click
 * made without it. FlashOFF clears the highlight after FlashTime milliseconds.
 */
using System;
using System.Linq;

namespace JalbeRen.Model.Implementation
{
    public class ASRDisplay : BaseDisplay
    {
        /// <summary>
        /// Row i is read from state byte i and column j from bit j (mask 1 &lt;&lt; j), so a state
        /// array needs exactly one byte per row. For example, byte 0 = 0x05 sets bits 0 and 2,
        /// which shows id27d and id27t and hides the other six elements of that row. Null cells
        /// leave their bit unused, and the all-null last row still takes a byte.
        /// </summary>
        public override string[,] Map { get; } = new string[,]
        {
            { "id27d", "id27s", "id27t", "id27e", "id27u", "id27k", "id27f", "DP27" },
            { "id27c", "id27r", "id27p", "id27b", "id27n", "id27m", "id27a", "DD27" },
            { "id26d", "id26s", "id26t", "id26e", "id26u", "id26k", "id26f", "DP26" },
            { "id26c", "id26r", "id26p", "id26b", "id26n", "id26m", "id26a", "DD26" },
            { "id25d", "id25s", "id25t", "id25e", "id25u", "id25k", "id25f", "DP25" },
            { "id25c", "id25r", "id25p", "id25b", "id25n", "id25m", "id25a", "DD25" },
            { "id24d", "id24s", "id24t", "id24e", "id24u", "id24k", "id24f", "DP24" },
            { "id24c", "id24r", "id24p", "id24b", "id24n", "id24m", "id24a", "DD24" },
            { "id23d", "id23s", "id23t", "id23e", "id23u", "id23k", "id23f", "DP23" },
            { "id23c", "id23r", "id23p", "id23b", "id23n", "id23m", "id23a", "DD23" },
            { "id22d", "id22s", "id22t", "id22e", "id22u", "id22k", "id22f", "DP22" },
            { "id22c", "id22r", "id22p", "id22b", "id22n", "id22m", "id22a", "DD22" },
            { "id21d", "id21s", "id21t", "id21e", "id21u", "id21k", "id21f", "DP21" },
            { "id21c", "id21r", "id21p", "id21b", "id21n", "id21m", "id21a", "DD21" },
            { "id20d", "id20s", "id20t", "id20e", "id20u", "id20k", "id20f", "DP20" },
            { "id20c", "id20r", "id20p", "id20b", "id20n", "id20m", "id20a", "DD20" },
            { "id19d", "id19s", "id19t", "id19e", "id19u", "id19k", "id19f", "DP19" },
            { "id19c", "id19r", "id19p", "id19b", "id19n", "id19m", "id19a", "DD19" },
            { "id18d", "id18s", "id18t", "id18e", "id18u", "id18k", "id18f", "DP18" },
            { "id18c", "id18r", "id18p", "id18b", "id18n", "id18m", "id18a", "DD18" },
            { "id17d", "id17s", "id17t", "id17e", "id17u", "id17k", "id17f", "DP17" },
            { "id17c", "id17r", "id17p", "id17b", "id17n", "id17m", "id17a", "DD17" },
            { "id16d", "id16s", "id16t", "id16e", "id16u", "id16k", "id16f", "DP16" },
            { "id16c", "id16r", "id16p", "id16b", "id16n", "id16m", "id16a", "DD16" },
            { "id15d", "id15s", "id15t", "id15e", "id15u", "id15k", "id15f", "DP15" },
            { "id15c", "id15r", "id15p", "id15b", "id15n", "id15m", "id15a", "DD15" },
            { "id14d", "id14s", "id14t", "id14e", "id14u", "id14k", "id14f", "DP14" },
            { "id14c", "id14r", "id14p", "id14b", "id14n", "id14m", "id14a", "DD14" },
            { "id13d", "id13s", "id13t", "id13e", "id13u", "id13k", "id13f", "DP13" },
            { "id13c", "id13r", "id13p", "id13b", "id13n", "id13m", "id13a", "DD13" },
            { "id12d", "id12s", "id12t", "id12e", "id12u", "id12k", "id12f", "DP12" },
            { "id12c", "id12r", "id12p", "id12b", "id12n", "id12m", "id12a", "DD12" },
            { "id11d", "id11s", "id11t", "id11e", "id11u", "id11k", "id11f", "DP11" },
            { "id11c", "id11r", "id11p", "id11b", "id11n", "id11m", "id11a", "DD11" },
            { "id10d", "id10s", "id10t", "id10e", "id10u", "id10k", "id10f", "DP10" },
            { "id10c", "id10r", "id10p", "id10b", "id10n", "id10m", "id10a", "DD10" },
            { "id9d", "id9s", "id9t", "id9e", "id9u", "id9k", "id9f", "DP9" },
            { "id9c", "id9r", "id9p", "id9b", "id9n", "id9m", "id9a", "DD9" },
            { "S14", "S7", "S6", "S5", "S4", "S3", "S2", "S1"},
            { "S31", "S29", "S13", "S12", "S11", "S10", "S9", "S8"},
            { "S30", "S28", "S27", "S26", "S18", "S17", "S16", "S15"},
            { "X4", "S25", "S24", "S23", "S22", "S21", "S20", "S19"},
            { "S32", "S33", "S34", "S35", "S36", "S37", "S38", "S39"},
            { "X1", "X2", "X3", "S44", "S43", "S42", "S41", "S40"},
            { "S45", "S46", "S47", "S48", null, null, null, null},
            { "S52", "S51", "S50", "S49", null, null, null, null},
            { "S53", "S54", "S55", "S56", "S57", "S58", "S59", "S60"},
            { "id8A", "id8B", "id8F", "id8G", "id8C", "id8E", "id8D", "DP8" },
            { "id7A", "id7B", "id7F", "id7G", "id7C", "id7E", "id7D", "DP7" },
            { "id6A", "id6B", "id6F", "id6G", "id6C", "id6E", "id6D", "DP6" },
            { "id5A", "id5B", "id5F", "id5G", "id5C", "id5E", "id5D", "DP5" },
            { "id4A", "id4B", "id4F", "id4G", "id4C", "id4E", "id4D", "DP4" },
            { "id3A", "id3B", "id3F", "id3G", "id3C", "id3E", "id3D", "DP3" },
            { "id2A", "id2B", "id2F", "id2G", "id2C", "id2E", "id2D", "DP2" },
            { "id1A", "id1B", "id1F", "id1G", "id1C", "id1E", "id1D", null},
            { null, null, null, null, null, null, null, null},
        };

        /// <summary>
        /// These initializers run before the BaseDisplay constructor body, which reads Map and
        /// SvgElevation to size the state array and DefaultSize. Highlights are painted on copies
        /// of SvgElevation, so it keeps its own fills.
        /// </summary>
        public override Svg.SvgDocument SvgDisplay { get; } = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(Properties.Resources.display));
        public override Svg.SvgDocument SvgElevation { get; } = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(Properties.Resources.elewacja));
        public override Svg.SvgDocument SvgDisplayScreenshoot { get; } = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(Properties.Resources.displaysnapshot));
        public override Svg.SvgDocument SvgElevationScreenshoot { get; } = Svg.SvgDocument.Open<Svg.SvgDocument>(new System.IO.MemoryStream(Properties.Resources.displayhole));

        /// <summary>
        /// While true, PressButton only queues clicked keys and returns 0, and the next click made
        /// while it is false combines them.
        /// </summary>
        private bool shift;
        /// <summary>
        /// Each key is its own bit, so several keys can be OR-ed into one code. Member names must
        /// equal the key paths' IDs minus "_background", because GetButton parses them by name.
        /// </summary>
        [Flags]
        enum EButtons
        {
            KEY_NONE = 0x0,
            pMode = 0x040000,
            pCal = 0x080000,
            pSetup = 0x800000,
            pInsert = 0x000800,
            pEsc = 0x0200,
            pF1 = 0x008000,
            pF2 = 0x004000,
            pF3 = 0x0400,
            pF4 = 0x0100,
            pEnter = 0x002000,
            pDelete = 0x001000,
            pFunction = 0x100000,
            pDatabase = 0x010000,
        }

        public override void KeyboardEvent(int keyValue, bool upDown)
        {
            // Only the Shift key is tracked, and upDown becomes the shift flag; every other key is
            // ignored.
            if (keyValue == (int)System.Windows.Forms.Keys.ShiftKey)
            {
                shift = upDown;
            }
        }
        public override int PressButton(System.Drawing.Point clickPoint, System.Drawing.Size imageSize)
        {
            try
            {
                // Scales the click from the shown image to the template's size, truncating. With a
                // default width of 800 and an image 400 wide, x = 100 becomes 200. A zero image
                // size throws here, and the catch returns 0.
                int X = (clickPoint.X * DefaultSize.Width) / imageSize.Width;
                int Y = (clickPoint.Y * DefaultSize.Height) / imageSize.Height;
                // The first path whose ID ends in "_background" and whose bounds contain the point
                // is the key. A click outside every key returns 0 and queues nothing.
                var button = SvgElevation.Descendants().Where(p => p is Svg.SvgPath && p.ID.EndsWith("_background") && (p as Svg.SvgPath).Bounds.Contains(X, Y)).FirstOrDefault() as Svg.SvgPath;
                if (button == null)
                    return 0;
                FlashON(button.ID);
                if (shift)
                {
                    return 0;
                }
                else
                {
                    // Drains every queued key. After shift-clicking pF1 and then clicking pEnter
                    // without shift, the result is 0x008000 | 0x002000 = 0x00A000.
                    EButtons id = GetButton();
                    FlashOFF();
                    return (int)id;
                }
            }
            catch { }
            return 0;
        }
        /// <summary>
        /// Reassigning ElevationState makes its setter repaint every queued key, so the new one
        /// shows as pressed.
        /// </summary>
        void FlashON(string id)
        {
            buttonPressed.Enqueue(id);
            ElevationState = SvgElevation;
        }
        /// <summary>
        /// The power key's path adds no bit. An ID with no matching member makes Enum.Parse throw,
        /// and PressButton's catch turns that into 0.
        /// </summary>
        EButtons GetButton()
        {
            EButtons b = EButtons.KEY_NONE;
            while (buttonPressed.TryDequeue(out string _id))
            {
                if (_id != "pOnOff_background")
                    b |= (EButtons)Enum.Parse(typeof(EButtons), _id.Substring(0, _id.Length - "_background".Length));
            }
            return b;
        }

        /// <summary>
        /// GetButton has already emptied the queue, so rebuilding from the template drops all
        /// highlights. The setter only notifies if the picture changes.
        /// </summary>
        async void FlashOFF()
        {
            await System.Threading.Tasks.Task.Delay(FlashTime);
            ElevationState = SvgElevation;

        }
    }
}
