namespace JalbeRen.View
{
    partial class ConnectionsForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectionsForm));
            this.listViewScales = new System.Windows.Forms.ListView();
            this.columnConnection = new System.Windows.Forms.ColumnHeader();
            this.columnDevice = new System.Windows.Forms.ColumnHeader();
            this.columnSerial = new System.Windows.Forms.ColumnHeader();
            this.labelStatus = new System.Windows.Forms.Label();
            this.buttonDefaultParams = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listViewScales
            // 
            this.listViewScales.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnConnection,
            this.columnDevice,
            this.columnSerial});
            this.listViewScales.FullRowSelect = true;
            this.listViewScales.HideSelection = false;
            this.listViewScales.MultiSelect = false;
            resources.ApplyResources(this.listViewScales, "listViewScales");
            this.listViewScales.Name = "listViewScales";
            this.listViewScales.View = System.Windows.Forms.View.Details;
            this.listViewScales.SelectedIndexChanged += new System.EventHandler(this.ListViewScales_SelectedIndexChanged);
            // 
            // columnConnection
            // 
            resources.ApplyResources(this.columnConnection, "columnConnection");
            // 
            // columnDevice
            // 
            resources.ApplyResources(this.columnDevice, "columnDevice");
            // 
            // columnSerial
            // 
            resources.ApplyResources(this.columnSerial, "columnSerial");
            // 
            // labelStatus
            // 
            resources.ApplyResources(this.labelStatus, "labelStatus");
            this.labelStatus.Name = "labelStatus";
            // 
            // buttonDefaultParams
            // 
            resources.ApplyResources(this.buttonDefaultParams, "buttonDefaultParams");
            this.buttonDefaultParams.Name = "buttonDefaultParams";
            this.buttonDefaultParams.Click += new System.EventHandler(this.ButtonDefaultParams_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Enabled = false;
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.Name = "buttonCancel";
            // 
            // ConnectionsForm
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.listViewScales);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.buttonDefaultParams);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.MinimizeBox = false;
            this.Name = "ConnectionsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Shown += new System.EventHandler(this.ConnectionsForm_Shown);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.ListView listViewScales;
        private System.Windows.Forms.ColumnHeader columnConnection;
        private System.Windows.Forms.ColumnHeader columnDevice;
        private System.Windows.Forms.ColumnHeader columnSerial;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.Button buttonDefaultParams;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
    }
}
