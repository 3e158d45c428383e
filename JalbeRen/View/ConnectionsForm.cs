/*
 * Searches the serial ports, the LAN and the JalbeRenBOX hubs for terminals in the background,
 * lists them and gives the chosen one back as Selected. The scales not chosen are released when
 * the form closes.
 */
using JalbeRen.Controller;
using JalbeRen.IoC;
using JalbeRen.Properties;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace JalbeRen.View
{
    public partial class ConnectionsForm : Form
    {
        private readonly IAppController controller;

        public ConnectionsForm(IAppController controller)
        {
            this.controller = controller;
            InitializeComponent();
        }

        public IScaleController Selected => listViewScales.SelectedItems.Cast<ListViewItem>().FirstOrDefault()?.Tag as IScaleController;

        private async void ConnectionsForm_Shown(object sender, EventArgs e)
        {
            labelStatus.Text = Resources.Searching;
            // The searches block their threads while they wait for answers, so each runs on a
            // thread of its own: on the pool they held every worker (two on two CPUs), and Mono adds
            // one only after half a second in which no work item was taken, which the serial read
            // loop of BelvaTecCOM never lets pass.
            var found = await Task.WhenAll(
                Task.Factory.StartNew(DeviceDetect.DetectLocalDevices, TaskCreationOptions.LongRunning),
                Task.Factory.StartNew(DeviceDetect.DetectLanDevices, TaskCreationOptions.LongRunning),
                Task.Factory.StartNew(DeviceDetect.DetectJalbeRenBOXDevices, TaskCreationOptions.LongRunning));
            if (IsDisposed)
            {
                foreach (var scale in found.SelectMany(x => x)) scale.Dispose();
                return;
            }
            foreach (var scale in found.SelectMany(x => x))
            {
                var item = new ListViewItem(new[] { scale.ConnectionString, scale.Info?.DEVICE_NAME, scale.Info?.SERIAL_NUMBER }) { Tag = scale };
                listViewScales.Items.Add(item);
                item.Selected = scale.ConnectionString == controller.CurrentScale?.ConnectionString;
            }
            labelStatus.Text = string.Format(Resources.Found, listViewScales.Items.Count);
        }

        private async void ButtonDefaultParams_Click(object sender, EventArgs e)
        {
            buttonDefaultParams.Enabled = false;
            labelStatus.Text = Resources.Searching;
            var port = await Task.Run(() =>
            {
                DeviceDetect.DetectAndSetDefaultParamsPortCOM();
                return DeviceDetect.ConfirmAfterSetDefaultParamsPortCOM();
            });
            if (IsDisposed) return;
            labelStatus.Text = string.IsNullOrEmpty(port) ? Resources.NoPortAnswered : string.Format(Resources.PortAnswered, port);
            buttonDefaultParams.Enabled = true;
        }

        private void ListViewScales_SelectedIndexChanged(object sender, EventArgs e) => buttonOK.Enabled = Selected != null;

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            var selected = DialogResult == DialogResult.OK ? Selected : null;
            foreach (var scale in listViewScales.Items.Cast<ListViewItem>().Select(x => x.Tag as IScaleController).Where(x => x != selected))
                scale.Dispose();
            base.OnFormClosed(e);
        }
    }
}
