/*
 * Tests the model and protocol code with no device attached. It covers R03 frames built, read back
 * and found inside a byte buffer, and JalbeRen frames round-tripped through Format and Parse. It
 * also checks scale info filled from a WINFO reply, the rules for accepting display states,
 * screenshots in three formats, and the mapping from clicked points to key codes.
 */
using JalbeRen.IoC;
using JalbeRen.Model;
using JalbeRen.Model.Implementation;
using JalbeRen.Protocol;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace JalbeRen.Tests
{
    public class ModelTests
    {
        [Fact]
        public void R03Frame_IsReadBackFromItsBytes()
        {
            var bytes = R03Frame.NewFromObjects("KEY", 512).Bytes;
            Assert.Equal("\u000601KEY\t512\t", Encoding.UTF8.GetString(bytes, 0, bytes.Length - 4));
            var frame = R03Frame.New(bytes);
            Assert.Equal(R03Frame.Direction.Request, frame.Type);
            Assert.Equal(1, frame.Address);
            Assert.Equal(new[] { "KEY", "512" }, frame.Fields);
        }

        [Fact]
        public void R03Frame_64FormsCarryAnyText()
        {
            // A tab would end a field in a plain frame. The 64 form keeps the plain text out of
            // the frame, yet New64 gives back both fields, tab included.
            var frame = R03Frame.NewFromObjects64("zażółć", "a\tb");
            Assert.DoesNotContain("zażółć", frame.Text);
            Assert.Equal(new[] { "zażółć", "a\tb" }, R03Frame.New64(frame.Bytes).Fields);
        }

        [Fact]
        public void R03Frame_IsDetectedInsideABuffer()
        {
            var buffer = Encoding.UTF8.GetBytes("noise").Concat(R03Frame.New(R03Frame.Direction.Response, 2, "DISPLAY", "00FF").Bytes).ToList();
            // Detect must skip the leading bytes that are not a frame. It takes a List here and a
            // byte array below.
            var frame = R03Frame.Detect(buffer);
            Assert.Equal(R03Frame.Direction.Response, frame.Type);
            Assert.Equal(2, frame.Address);
            Assert.Equal(new[] { "DISPLAY", "00FF" }, frame.Fields);
            Assert.Null(R03Frame.Detect(Encoding.UTF8.GetBytes("no frame\r\n")));
            var corrupted = R03Frame.New(R03Frame.Direction.Response, 2, "DISPLAY", "00FF").Bytes;
            // Flipping the low bit of a byte inside the frame must make Detect return null instead
            // of a damaged frame.
            corrupted[5] ^= 1;
            Assert.Null(R03Frame.Detect(corrupted));
        }

        [Fact]
        public void JalbeRenFrame_ParseGivesBackTheNamedFrame()
        {
            var request = new JalbeRenRequestResources();
            var devices = new List<ScaleInfo> { new ScaleInfo { DEVICE_NAME = "8 R", ENTRYPOINT = "JalbeRenBOX/1" } };
            var parsed = JalbeRenFrame.Parse(new JalbeRenResponseResources(request, devices).Format());
            var response = Assert.IsType<JalbeRenResponseResources>(parsed);
            Assert.Equal(request.ID, response.REQUEST.ID);
            Assert.Equal("JalbeRenBOX/1", response.DEVICES.Single().ENTRYPOINT);
            Assert.IsType<JalbeRenRequestResources>(JalbeRenFrame.Parse(request.Format()));
            // Text that is not a frame gives null, and so does a FRAME naming an unrecognised
            // type; neither throws.
            Assert.Null(JalbeRenFrame.Parse("<svg/>"));
            Assert.Null(JalbeRenFrame.Parse("{\"FRAME\":\"String\"}"));
        }

        [Fact]
        public void ObjectFactory_FillsScaleInfoFromWinfo()
        {
            // Each <KEY=VALUE> pair after WINFO ends up in the matching property, and the reply
            // carries its trailing CRLF.
            var info = ObjectFactory.New<IScaleInfo>("WINFO<DEVICE_TYPE=T><TRANSMISSION_TYPE=RS232><SOFTWARE_VERSION=1.2><DEVICE_NAME=PS R><SERIAL_NUMBER=42>\r\n");
            Assert.Equal("PS R", info.DEVICE_NAME);
            Assert.Equal("42", info.SERIAL_NUMBER);
            Assert.Equal("1.2", info.SOFTWARE_VERSION);
        }

        [Fact]
        public void BaseDisplay_KeepsOnlyNewStatesOfTheRightSize()
        {
            var display = new R4Display();
            var changes = 0;
            display.PropertyChanged += (s, e) => changes++;
            // A 3-byte state is ignored, while nine bytes is the length this display accepts.
            display.DisplayState = new byte[3];
            Assert.Equal(0, changes);
            // A new all-zero array has the same content as the current state, so no event is
            // raised; the comparison is by content, not by reference.
            display.DisplayState = new byte[9];
            Assert.Equal(0, changes);
            var state = new byte[9];
            state[5] = 0x06;
            display.DisplayState = state;
            Assert.Equal(1, changes);
            Assert.Same(state, display.DisplayState);
            // Null resets the state to nine zero bytes and counts as a change.
            display.DisplayState = null;
            Assert.Equal(2, changes);
            Assert.Equal(new byte[9], display.DisplayState);
        }

        [Fact]
        public void BaseDisplay_ScreenshotsInEachFormat()
        {
            var display = new R8Display();
            var state = new byte[9];
            state[5] = 0x01; // id1A
            // The checks look only at the PNG signature, the JPEG start-of-image marker and the
            // opacity of two SVG elements.
            var png = display.DisplayScreenshoot(state, 300, 180, EScreenshotFormat.PNG);
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, display.ElevationScreenshoot(state, 300, 180, EScreenshotFormat.JPG).Take(2));
            var svg = Encoding.UTF8.GetString(display.DisplayScreenshoot(state, 300, 180, EScreenshotFormat.SVG));
            Assert.Matches("id=\"id1A\"[^>]*opacity=\"1\"", svg);
            Assert.Matches("id=\"id1B\"[^>]*opacity=\"0\"", svg);
            // A state that is not a byte array gives null instead of a picture.
            Assert.Null(display.DisplayScreenshoot("not a state", 300, 180, EScreenshotFormat.PNG));
        }

        [Fact]
        public void ASRDisplay_PressButtonGivesKeyCodesAndCombinesWithShift()
        {
            var display = new ASRDisplay();
            var size = display.DefaultSize;
            Point F1 = new Point(610, 295), Enter = new Point(295, 390);
            Assert.Equal(0x008000, display.PressButton(F1, size));
            // Points are scaled from the given size to DefaultSize, so (357, 147) on the half-size
            // 400 by 240 picture lands on F2.
            Assert.Equal(0x004000, display.PressButton(new Point(357, 147), new Size(400, 240))); // F2 on a picture of half the size
            Assert.Equal(0, display.PressButton(new Point(5, 5), size));
            display.KeyboardEvent((int)Keys.ShiftKey, true);
            // A press while shift is held returns 0. After shift goes up, Enter gives 0x00A000,
            // which is F1's 0x008000 plus 0x002000, so the shifted key is carried into the next
            // press.
            Assert.Equal(0, display.PressButton(F1, size));
            display.KeyboardEvent((int)Keys.ShiftKey, false);
            Assert.Equal(0x00A000, display.PressButton(Enter, size));
        }

        [Fact]
        public void R4Display_PressButtonGivesKeyCodesAndCombinesWithShift()
        {
            var display = new R4Display();
            var size = display.DefaultSize;
            Point Zero = new Point(193, 260), Tare = new Point(301, 260);
            Assert.Equal(0x100, display.PressButton(Tare, size));
            Assert.Equal(0, display.PressButton(new Point(5, 5), size));
            display.KeyboardEvent((int)Keys.ShiftKey, true);
            // The same holds here: Zero under shift gives 0, and the next Tare gives 0x300, which
            // is Tare's 0x100 plus 0x200.
            Assert.Equal(0, display.PressButton(Zero, size));
            display.KeyboardEvent((int)Keys.ShiftKey, false);
            Assert.Equal(0x300, display.PressButton(Tare, size));
        }
    }
}
