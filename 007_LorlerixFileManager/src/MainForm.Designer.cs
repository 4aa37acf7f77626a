namespace Lorlerix.FileManager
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
            this.menuFile = new System.Windows.Forms.MenuItem();
            this.menuAdvanced = new System.Windows.Forms.MenuItem();
            this.menuClose = new System.Windows.Forms.MenuItem();
            this.menuEdit = new System.Windows.Forms.MenuItem();
            this.menuCut = new System.Windows.Forms.MenuItem();
            this.menuCopy = new System.Windows.Forms.MenuItem();
            this.menuPaste = new System.Windows.Forms.MenuItem();
            this.menuView = new System.Windows.Forms.MenuItem();
            this.menuThumbnailsStyle = new System.Windows.Forms.MenuItem();
            this.menuIconStyle = new System.Windows.Forms.MenuItem();
            this.menuListStyle = new System.Windows.Forms.MenuItem();
            this.menuReportStyle = new System.Windows.Forms.MenuItem();
            this.menuSep = new System.Windows.Forms.MenuItem();
            this.menuRefresh = new System.Windows.Forms.MenuItem();
            this.folderView = new LogicNP.FolderViewControl.FolderView();
            this.fileView = new LogicNP.FileViewControl.FileView(this.components);
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.menuRestoreVerifyXml = new System.Windows.Forms.MenuItem();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuFile,
            this.menuEdit,
            this.menuView});
            // 
            // menuFile
            // 
            this.menuFile.Index = 0;
            this.menuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuAdvanced,
            this.menuClose});
            this.menuFile.Text = "File";
            // 
            // menuAdvanced
            // 
            this.menuAdvanced.Index = 0;
            this.menuAdvanced.Text = "Advanced View";
            this.menuAdvanced.Click += new System.EventHandler(this.menuAdvanced_Click);
            // 
            // menuClose
            // 
            this.menuClose.Index = 1;
            this.menuClose.Text = "Close";
            this.menuClose.Click += new System.EventHandler(this.menuClose_Click);
            // 
            // menuEdit
            // 
            this.menuEdit.Index = 1;
            this.menuEdit.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuCut,
            this.menuCopy,
            this.menuPaste});
            this.menuEdit.Text = "Edit";
            // 
            // menuCut
            // 
            this.menuCut.Index = 0;
            this.menuCut.Text = "Cut";
            this.menuCut.Click += new System.EventHandler(this.menuCut_Click);
            // 
            // menuCopy
            // 
            this.menuCopy.Index = 1;
            this.menuCopy.Text = "Copy";
            this.menuCopy.Click += new System.EventHandler(this.menuCopy_Click);
            // 
            // menuPaste
            // 
            this.menuPaste.Index = 2;
            this.menuPaste.Text = "Paste";
            this.menuPaste.Click += new System.EventHandler(this.menuPaste_Click);
            // 
            // menuView
            // 
            this.menuView.Index = 2;
            this.menuView.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuThumbnailsStyle,
            this.menuIconStyle,
            this.menuListStyle,
            this.menuReportStyle,
            this.menuSep,
            this.menuRefresh});
            this.menuView.Text = "View";
            // 
            // menuThumbnailsStyle
            // 
            this.menuThumbnailsStyle.Index = 0;
            this.menuThumbnailsStyle.RadioCheck = true;
            this.menuThumbnailsStyle.Text = "Thumbnails";
            this.menuThumbnailsStyle.Click += new System.EventHandler(this.menuThumbnailsStyle_Click);
            // 
            // menuIconStyle
            // 
            this.menuIconStyle.Index = 1;
            this.menuIconStyle.RadioCheck = true;
            this.menuIconStyle.Text = "Icons";
            this.menuIconStyle.Click += new System.EventHandler(this.menuIconStyle_Click);
            // 
            // menuListStyle
            // 
            this.menuListStyle.Index = 2;
            this.menuListStyle.RadioCheck = true;
            this.menuListStyle.Text = "List";
            this.menuListStyle.Click += new System.EventHandler(this.menuListStyle_Click);
            // 
            // menuReportStyle
            // 
            this.menuReportStyle.Checked = true;
            this.menuReportStyle.Index = 3;
            this.menuReportStyle.RadioCheck = true;
            this.menuReportStyle.Text = "Details";
            this.menuReportStyle.Click += new System.EventHandler(this.menuReportStyle_Click);
            // 
            // menuSep
            // 
            this.menuSep.Index = 4;
            this.menuSep.Text = "-";
            // 
            // menuRefresh
            // 
            this.menuRefresh.Index = 5;
            this.menuRefresh.Text = "Refresh";
            this.menuRefresh.Click += new System.EventHandler(this.menuRefresh_Click);
            // 
            // folderView
            // 
            this.folderView.AllowNodeRenaming = false;
            this.folderView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.folderView.HasLinesAtRoot = true;
            this.folderView.Location = new System.Drawing.Point(0, 0);
            this.folderView.Name = "folderView";
            this.folderView.QueryHasSubFolders = true;
            this.folderView.Size = new System.Drawing.Size(214, 458);
            this.folderView.TabIndex = 1;
            this.folderView.Text = "folderView1";
            this.folderView.BeforeSelect += new LogicNP.FolderViewControl.BeforeSelectHandler(this.folderView_BeforeSelect);
            this.folderView.BeforeShellCommandExecute += new LogicNP.FolderViewControl.BeforeShellCommandExecuteHandler(this.folderView_BeforeShellCommandExecute);
            this.folderView.AfterSelect += new LogicNP.FolderViewControl.AfterSelectHandler(this.folderView_AfterSelect);
            this.folderView.PopupContextMenu += new LogicNP.FolderViewControl.PopupContextMenuEventHandler(this.folderView_PopupContextMenu);
            this.folderView.CustomContextMenuItemSelect += new LogicNP.FolderViewControl.CustomContextMenuItemSelectHandler(this.folderView_CustomContextMenuItemSelect);
            this.folderView.FolderViewDragStart += new LogicNP.FolderViewControl.FolderViewDragStartEventHandler(this.folderView_FolderViewDragStart);
            // 
            // fileView
            // 
            this.fileView.AllowFileExecution = false;
            this.fileView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fileView.Location = new System.Drawing.Point(0, 0);
            this.fileView.Name = "fileView";
            this.fileView.Size = new System.Drawing.Size(426, 458);
            this.fileView.TabIndex = 2;
            this.fileView.Text = "fileView1";
            this.fileView.ViewStyle = LogicNP.FileViewControl.ViewStyles.Details;
            this.fileView.BeforeShellCommandExecute += new LogicNP.FileViewControl.BeforeShellCommandExecuteHandler(this.fileView_BeforeShellCommandExecute);
            this.fileView.PopupContextMenu += new LogicNP.FileViewControl.PopupContextMenuEventHandler(this.fileView_PopupContextMenu);
            this.fileView.FileViewDragStart += new LogicNP.FileViewControl.FileViewDragStartEventHandler(this.fileView_FileViewDragStart);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.folderView);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.fileView);
            this.splitContainer1.Size = new System.Drawing.Size(644, 458);
            this.splitContainer1.SplitterDistance = 214;
            this.splitContainer1.TabIndex = 10;
            // 
            // menuRestoreVerifyXml
            // 
            this.menuRestoreVerifyXml.Index = -1;
            this.menuRestoreVerifyXml.Text = "Restore Default Verify.xml";
            this.menuRestoreVerifyXml.Visible = false;
            this.menuRestoreVerifyXml.Click += new System.EventHandler(this.menuRestoreVerifyXml_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(644, 458);
            this.Controls.Add(this.splitContainer1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.Text = "VQC File Manager";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuFile;
        private System.Windows.Forms.MenuItem menuClose;
        private System.Windows.Forms.MenuItem menuEdit;
        private System.Windows.Forms.MenuItem menuCut;
        private System.Windows.Forms.MenuItem menuCopy;
        private System.Windows.Forms.MenuItem menuPaste;
        private System.Windows.Forms.MenuItem menuView;
        private System.Windows.Forms.MenuItem menuThumbnailsStyle;
        private System.Windows.Forms.MenuItem menuIconStyle;
        private System.Windows.Forms.MenuItem menuListStyle;
        private System.Windows.Forms.MenuItem menuReportStyle;
        private System.Windows.Forms.MenuItem menuRefresh;
        private LogicNP.FolderViewControl.FolderView folderView;
        private LogicNP.FileViewControl.FileView fileView;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.MenuItem menuSep;
        private System.Windows.Forms.MenuItem menuAdvanced;
        private System.Windows.Forms.MenuItem menuRestoreVerifyXml;
    }
}
