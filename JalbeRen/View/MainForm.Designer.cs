namespace JalbeRen.View
{
    partial class MainForm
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.pictureBoxDisplay = new System.Windows.Forms.PictureBox();
            this.bindingSourceApp = new System.Windows.Forms.BindingSource(this.components);
            this.contextMenuStripMain = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.resetProportionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scaleWidthToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scaleHeightToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.defaultSizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.printscreenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.displayToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.displayLayoutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.languageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.polishToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.englishToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.connectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.DisconnectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ConnectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveFileDialogScreenShoot = new System.Windows.Forms.SaveFileDialog();
            this.bindingSourceLayout = new System.Windows.Forms.BindingSource(this.components);
            this.splashScreenManager1 = new DevExpress.XtraSplashScreen.SplashScreenManager(this, typeof(WaitForm2), true, true, true);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxDisplay)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSourceApp)).BeginInit();
            this.contextMenuStripMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSourceLayout)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBoxDisplay
            // 
            this.pictureBoxDisplay.BackColor = System.Drawing.Color.FromArgb(10, 10, 30);
            resources.ApplyResources(this.pictureBoxDisplay, "pictureBoxDisplay");
            this.pictureBoxDisplay.Name = "pictureBoxDisplay";
            this.pictureBoxDisplay.TabStop = false;
            this.pictureBoxDisplay.MouseClick += new System.Windows.Forms.MouseEventHandler(this.PictureBoxDisplay_MouseClick);
            // 
            // bindingSourceApp
            // 
            this.bindingSourceApp.DataSource = typeof(JalbeRen.Controller.IAppController);
            // 
            // contextMenuStripMain
            // 
            this.contextMenuStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.resetProportionToolStripMenuItem,
            this.printscreenToolStripMenuItem,
            this.languageToolStripMenuItem,
            this.connectionToolStripMenuItem});
            this.contextMenuStripMain.Name = "contextMenuStripMain";
            resources.ApplyResources(this.contextMenuStripMain, "contextMenuStripMain");
            // 
            // resetProportionToolStripMenuItem
            // 
            this.resetProportionToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.scaleWidthToolStripMenuItem,
            this.scaleHeightToolStripMenuItem,
            this.defaultSizeToolStripMenuItem});
            this.resetProportionToolStripMenuItem.Name = "resetProportionToolStripMenuItem";
            resources.ApplyResources(this.resetProportionToolStripMenuItem, "resetProportionToolStripMenuItem");
            // 
            // scaleWidthToolStripMenuItem
            // 
            this.scaleWidthToolStripMenuItem.Name = "scaleWidthToolStripMenuItem";
            resources.ApplyResources(this.scaleWidthToolStripMenuItem, "scaleWidthToolStripMenuItem");
            this.scaleWidthToolStripMenuItem.Click += new System.EventHandler(this.ScaleWidthToolStripMenuItem_Click);
            // 
            // scaleHeightToolStripMenuItem
            // 
            this.scaleHeightToolStripMenuItem.Name = "scaleHeightToolStripMenuItem";
            resources.ApplyResources(this.scaleHeightToolStripMenuItem, "scaleHeightToolStripMenuItem");
            this.scaleHeightToolStripMenuItem.Click += new System.EventHandler(this.ScaleHeightToolStripMenuItem_Click);
            // 
            // defaultSizeToolStripMenuItem
            // 
            this.defaultSizeToolStripMenuItem.Name = "defaultSizeToolStripMenuItem";
            resources.ApplyResources(this.defaultSizeToolStripMenuItem, "defaultSizeToolStripMenuItem");
            this.defaultSizeToolStripMenuItem.Click += new System.EventHandler(this.DefaultSizeToolStripMenuItem_Click);
            // 
            // printscreenToolStripMenuItem
            // 
            this.printscreenToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.displayToolStripMenuItem,
            this.displayLayoutToolStripMenuItem});
            this.printscreenToolStripMenuItem.Name = "printscreenToolStripMenuItem";
            resources.ApplyResources(this.printscreenToolStripMenuItem, "printscreenToolStripMenuItem");
            // 
            // displayToolStripMenuItem
            // 
            this.displayToolStripMenuItem.Name = "displayToolStripMenuItem";
            resources.ApplyResources(this.displayToolStripMenuItem, "displayToolStripMenuItem");
            this.displayToolStripMenuItem.Click += new System.EventHandler(this.DisplayToolStripMenuItem_Click);
            // 
            // displayLayoutToolStripMenuItem
            // 
            this.displayLayoutToolStripMenuItem.Name = "displayLayoutToolStripMenuItem";
            resources.ApplyResources(this.displayLayoutToolStripMenuItem, "displayLayoutToolStripMenuItem");
            this.displayLayoutToolStripMenuItem.Click += new System.EventHandler(this.DisplayLayoutToolStripMenuItem_Click);
            // 
            // languageToolStripMenuItem
            // 
            this.languageToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.polishToolStripMenuItem,
            this.englishToolStripMenuItem});
            this.languageToolStripMenuItem.Name = "languageToolStripMenuItem";
            resources.ApplyResources(this.languageToolStripMenuItem, "languageToolStripMenuItem");
            // 
            // polishToolStripMenuItem
            // 
            this.polishToolStripMenuItem.Name = "polishToolStripMenuItem";
            resources.ApplyResources(this.polishToolStripMenuItem, "polishToolStripMenuItem");
            this.polishToolStripMenuItem.Click += new System.EventHandler(this.PolishToolStripMenuItem_Click);
            // 
            // englishToolStripMenuItem
            // 
            this.englishToolStripMenuItem.Name = "englishToolStripMenuItem";
            resources.ApplyResources(this.englishToolStripMenuItem, "englishToolStripMenuItem");
            this.englishToolStripMenuItem.Click += new System.EventHandler(this.EnglishToolStripMenuItem_Click);
            // 
            // connectionToolStripMenuItem
            // 
            this.connectionToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.DisconnectToolStripMenuItem,
            this.ConnectToolStripMenuItem});
            this.connectionToolStripMenuItem.Name = "connectionToolStripMenuItem";
            resources.ApplyResources(this.connectionToolStripMenuItem, "connectionToolStripMenuItem");
            // 
            // DisconnectToolStripMenuItem
            // 
            this.DisconnectToolStripMenuItem.Name = "DisconnectToolStripMenuItem";
            resources.ApplyResources(this.DisconnectToolStripMenuItem, "DisconnectToolStripMenuItem");
            this.DisconnectToolStripMenuItem.Click += new System.EventHandler(this.DisconnectToolStripMenuItem_Click);
            // 
            // ConnectToolStripMenuItem
            // 
            this.ConnectToolStripMenuItem.Name = "ConnectToolStripMenuItem";
            resources.ApplyResources(this.ConnectToolStripMenuItem, "ConnectToolStripMenuItem");
            this.ConnectToolStripMenuItem.Click += new System.EventHandler(this.ConnectToolStripMenuItem_Click);
            // 
            // saveFileDialogScreenShoot
            // 
            this.saveFileDialogScreenShoot.DefaultExt = "svg";
            this.saveFileDialogScreenShoot.FileName = "screenshoot";
            resources.ApplyResources(this.saveFileDialogScreenShoot, "saveFileDialogScreenShoot");
            // 
            // bindingSourceLayout
            // 
            this.bindingSourceLayout.DataMember = "Layout";
            this.bindingSourceLayout.DataSource = this.bindingSourceApp;
            // 
            // splashScreenManager1
            // 
            this.splashScreenManager1.ClosingDelay = 500;
            // 
            // MainForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ContextMenuStrip = this.contextMenuStripMain;
            this.Controls.Add(this.pictureBoxDisplay);
            this.DataBindings.Add(new System.Windows.Forms.Binding("Location", this.bindingSourceLayout, "WindowLocation", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.DataBindings.Add(new System.Windows.Forms.Binding("Size", this.bindingSourceLayout, "WindowSize", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.DoubleBuffered = true;
            this.KeyPreview = true;
            this.Name = "MainForm";
            this.ShowIcon = false;
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.SizeChanged += new System.EventHandler(this.MainForm_SizeChanged);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyUp);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxDisplay)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSourceApp)).EndInit();
            this.contextMenuStripMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.bindingSourceLayout)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.PictureBox pictureBoxDisplay;
        private System.Windows.Forms.BindingSource bindingSourceApp;
        private System.Windows.Forms.BindingSource bindingSourceLayout;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripMain;
        private System.Windows.Forms.ToolStripMenuItem resetProportionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem printscreenToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem languageToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem connectionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem scaleWidthToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem scaleHeightToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem defaultSizeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem displayToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem displayLayoutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem polishToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem englishToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem DisconnectToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ConnectToolStripMenuItem;
        private System.Windows.Forms.SaveFileDialog saveFileDialogScreenShoot;
        private DevExpress.XtraSplashScreen.SplashScreenManager splashScreenManager1;
    }
}
