namespace nordavia
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.licenseFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.licenseFileTreeView = new System.Windows.Forms.TreeView();
            this.featuresUsageGroupBox = new System.Windows.Forms.GroupBox();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resetToDefaultsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // licenseFileDialog
            // 
            this.licenseFileDialog.Filter = "*.dat|*.dat|*.lic|*.lic";
            this.licenseFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(this.openLicenseFileDialog_FileOk);
            // 
            // licenseFileTreeView
            // 
            this.licenseFileTreeView.Location = new System.Drawing.Point(11, 32);
            this.licenseFileTreeView.Name = "licenseFileTreeView";
            this.licenseFileTreeView.Size = new System.Drawing.Size(191, 856);
            this.licenseFileTreeView.TabIndex = 2;
            this.licenseFileTreeView.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.licenseFileTreeView_AfterLabelEdit);
            this.licenseFileTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.licenseFileTree_AfterSelect);
            this.licenseFileTreeView.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.licenseFileTreeView_BeforeLabelEdit);
            // 
            // featuresUsageGroupBox
            // 
            this.featuresUsageGroupBox.AccessibleDescription = "";
            this.featuresUsageGroupBox.AccessibleName = "";
            this.featuresUsageGroupBox.Location = new System.Drawing.Point(208, 32);
            this.featuresUsageGroupBox.Name = "featuresUsageGroupBox";
            this.featuresUsageGroupBox.Size = new System.Drawing.Size(874, 856);
            this.featuresUsageGroupBox.TabIndex = 11;
            this.featuresUsageGroupBox.TabStop = false;
            this.featuresUsageGroupBox.Visible = false;
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.resetToDefaultsToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1094, 24);
            this.menuStrip1.TabIndex = 12;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.editToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.Size = new System.Drawing.Size(100, 22);
            this.openToolStripMenuItem.Text = "Open";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.Size = new System.Drawing.Size(100, 22);
            this.editToolStripMenuItem.Text = "Edit";
            this.editToolStripMenuItem.Click += new System.EventHandler(this.editToolStripMenuItem_Click);
            // 
            // resetToDefaultsToolStripMenuItem
            // 
            this.resetToDefaultsToolStripMenuItem.Name = "resetToDefaultsToolStripMenuItem";
            this.resetToDefaultsToolStripMenuItem.Size = new System.Drawing.Size(47, 20);
            this.resetToDefaultsToolStripMenuItem.Text = "Reset";
            this.resetToDefaultsToolStripMenuItem.Click += new System.EventHandler(this.resetToDefaultsToolStripMenuItem_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1094, 900);
            this.Controls.Add(this.featuresUsageGroupBox);
            this.Controls.Add(this.licenseFileTreeView);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "Form1";
            this.Text = "uniPaaS License Monitor";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.OpenFileDialog licenseFileDialog;
        private System.Windows.Forms.TreeView licenseFileTreeView;
        private System.Windows.Forms.GroupBox featuresUsageGroupBox;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem resetToDefaultsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem;
    }
}
