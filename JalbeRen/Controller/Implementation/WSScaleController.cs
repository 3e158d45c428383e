/*
 * A device behind a JalbeRenBOX hub: the hub pushes the display as SVG text, which becomes the
 * DisplayState of the WSDisplay.
 */
using JalbeRen.Model.Implementation;
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WSConn;

namespace JalbeRen.Controller.Implementation
{
    public class WSScaleController : ScaleController
    {
        public WSScaleController(WSDisplay display, WSConnection conn, ScaleInfo info) : base(display, conn, info)
        {
            conn.Received += OnReceived;
        }

        private void OnReceived(DateTime time, byte[] data)
        {
            var text = Encoding.UTF8.GetString(data);
            if (text.TrimStart().StartsWith("<"))
                Display.DisplayState = text;
        }

        protected override Task Refresh(CancellationToken token) => Task.CompletedTask;
    }
}
