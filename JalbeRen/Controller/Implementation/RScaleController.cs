/*
 * A serial or TCP terminal: the display memory is polled with DISPLAY and shown by a segment
 * display (ASRDisplay, R4Display or R8Display).
 */
using BelvaTec;
using JalbeRen.Model;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalbeRen.Controller.Implementation
{
    public class RScaleController : ScaleController
    {
        public RScaleController(IDisplay display, IKBConn conn, IScaleInfo info) : base(display, conn, info)
        {
        }

        protected override async Task Refresh(CancellationToken token)
        {
            var memory = (await Request(TimeSpan.FromSeconds(2), "DISPLAY")).Fields.ElementAtOrDefault(1) ?? string.Empty;
            Display.DisplayState = Enumerable.Range(0, memory.Length / 2).Select(i => Convert.ToByte(memory.Substring(i * 2, 2), 16)).ToArray();
        }
    }
}
