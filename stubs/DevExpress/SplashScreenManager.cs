/*
 * Stand-in for the two DevExpress types the program uses (DevExpress is not served): a
 * SplashScreenManager that shows and closes a plain wait form over its parent window, and the
 * WaitForm base class. Calls from other threads are passed to the parent's UI thread.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace DevExpress.XtraWaitForm
{
    public class WaitForm : Form
    {
        public WaitForm()
        {
            FormBorderStyle = FormBorderStyle.FixedSingle;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(260, 60);
        }
    }
}

namespace DevExpress.XtraSplashScreen
{
    public class SplashScreenManager
    {
        private readonly Form parent;
        private readonly Type formType;
        private Form form;

        public SplashScreenManager(Form parentForm, Type waitFormType, bool useFadeIn, bool useFadeOut, bool throwExceptionIfAlreadyOpened)
        {
            parent = parentForm;
            formType = waitFormType;
        }

        /// <summary>
        /// Milliseconds the wait form stays after CloseWaitForm.
        /// </summary>
        public int ClosingDelay { get; set; }

        public bool IsSplashFormVisible => form != null;

        public void ShowWaitForm()
        {
            if (form != null) return;
            form = (Form)Activator.CreateInstance(formType);
            var shown = form;
            OnUiThread(() =>
            {
                shown.Show(parent);
                shown.Location = new Point(parent.Left + (parent.Width - shown.Width) / 2, parent.Top + (parent.Height - shown.Height) / 2);
            });
        }

        public async void CloseWaitForm()
        {
            var shown = form;
            form = null;
            if (shown == null) return;
            await Task.Delay(ClosingDelay);
            parent.BeginInvoke(new Action(shown.Dispose));
        }

        private void OnUiThread(Action action)
        {
            if (parent.InvokeRequired) parent.BeginInvoke(action); else action();
        }
    }
}
