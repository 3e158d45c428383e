namespace JalbeRen.View
{
    partial class WaitForm2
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WaitForm2));
            this.labelWait = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelWait
            // 
            resources.ApplyResources(this.labelWait, "labelWait");
            this.labelWait.Name = "labelWait";
            // 
            // WaitForm2
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.labelWait);
            this.Name = "WaitForm2";
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label labelWait;
    }
}
