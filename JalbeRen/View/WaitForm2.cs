/*
 * The wait form MainForm shows while no scale is current.
 */
using DevExpress.XtraWaitForm;

namespace JalbeRen.View
{
    public partial class WaitForm2 : WaitForm
    {
        public WaitForm2()
        {
            InitializeComponent();
        }
    }
}
