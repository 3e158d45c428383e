/*
 * Asks which way the factory access is to be switched (item 0 unlock, item 1 lock) and the
 * password; MainForm checks them and asks the scale.
 */
using System.Windows.Forms;

namespace JalbeRen.View
{
    public partial class UnlockFactoryView : Form
    {
        public UnlockFactoryView()
        {
            InitializeComponent();
            cmbAction.SelectedIndex = 0;
        }
    }
}
