/*
 * Contract for a controller of one scale: it exposes the scale's display, connection and details,
 * a settable connection string, keep-alive switching, forwarding of clicks and keys, and the factory access switch.
 */
using System;

namespace JalbeRen.Controller
{
    public interface IScaleController : System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        JalbeRen.Model.IDisplay Display { get; }

        BelvaTec.IKBConn Conn { get; }

        JalbeRen.Model.IScaleInfo Info { get; }

        string ConnectionString { get; set; }

        void KeepConnAlive(bool flag);
        void PressButton(System.Drawing.Point clickPoint, System.Drawing.Size imageSize);
        void KeyboardEvent(int keyValue, bool upDown);
        System.Threading.Tasks.Task<bool> ChangeFactoryAccess(bool flag);
    }

}
