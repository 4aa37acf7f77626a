/*
 * Runs a two-pane file manager in which a folder tree drives a file list. The tree's roots are
 * limited to fixed VQC folders plus drives that isRemovableDrive accepts. AddRootFolders rebuilds
 * those roots and records them in rootNodes, so drive arrival and removal events from
 * DriveDetector can insert or delete the matching tree root by path. Both panes prune their shell
 * context menus to a few edit commands. Shell "delete" commands are intercepted, confirmed,
 * carried out with Directory.Delete or File.Delete, and then cancelled so the control's own delete
 * does not run. Advanced mode, unlocked through an access-code dialog, adds three more VQC folders
 * as roots.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using LogicNP.FolderViewControl;
using LogicNP.FileViewControl;
using Lorlerix.Utils.Win32;

namespace Lorlerix.FileManager
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// The trailing backslash lets the code build paths by plain concatenation, such as VQCDir
        /// + "Config" giving D:\Lorlerix\VQC\Config.
        /// </summary>
        private const string VQCDir = @"D:\Lorlerix\VQC\";
        /// <summary>
        /// The leading backslash is needed because this is appended directly to
        /// Application.StartupPath, which has no trailing separator.
        /// </summary>
        private const string DefaultXmlFile = @"\config\DefaultVerify.xml";

        DriveDetector driveDetector;
        /// <summary>
        /// Holds the tree's root nodes so removeDrive can find a root by its path and delete it. It
        /// is cleared and refilled by AddRootFolders, and extended when a drive arrives.
        /// </summary>
        List<FOVTreeNode> rootNodes = new List<FOVTreeNode>();

        public MainForm()
        {
            // Controls must exist before the detector's handlers can run, because those handlers
            // touch folderView.
            InitializeComponent();

            driveDetector = new DriveDetector();
            driveDetector.DeviceArrived += new DriveDetectorEventHandler(driveDetector_DeviceArrived);
            driveDetector.DeviceRemoved += new DriveDetectorEventHandler(driveDetector_DeviceRemoved);
            driveDetector.QueryRemove += new DriveDetectorEventHandler(driveDetector_QueryRemove);
        }

        // MainForm_Load
        private void MainForm_Load(object sender, EventArgs e)
        {
            // Linking the tree to the file list comes first, so the list shows the selected folder
            // before the roots are rebuilt.
            folderView.FileView = fileView;
            fileView.CurrentFolder = folderView.SelectedNode.Path;

            AddRootFolders();
        }

        void driveDetector_DeviceRemoved(object sender, DriveDetectorEventArgs e)
        {
            removeDrive(e.Drive);
        }

        void removeDrive(string drive)
        {
            // Only the first root whose path matches the drive string exactly is removed.
            foreach (FOVTreeNode r in rootNodes)
            {
                if (r.Path == drive)
                {
                    r.Delete();
                    rootNodes.Remove(r);
                    // The break is required: continuing the foreach after Remove changes the list
                    // would throw InvalidOperationException.
                    break;
                }
            }
        }

        void driveDetector_DeviceArrived(object sender, DriveDetectorEventArgs e)
        {
            // The drive is inserted before the first root whose path sorts after it, and index
            // stays -1 when none does. For example, with roots D:\Lorlerix\VQC\Config,
            // D:\Lorlerix\VQC\Archive and F:\, an arriving E:\ gets index 2.
            int index = -1;
            for (int i = 0; i < rootNodes.Count; i++)
            {
                if (e.Drive.CompareTo(rootNodes[i].Path) < 0)
                {
                    index = i;
                    break;
                }
            }
            // The new node goes into the tree at index, but rootNodes.Add appends it to the end of
            // the list whatever index was.
            rootNodes.Add(folderView.AddRootNode(e.Drive, index));
        }

        /// <summary>
        /// A removal query is handled exactly like an actual removal: the drive's root node is
        /// dropped at once.
        /// </summary>
        void driveDetector_QueryRemove(object sender, DriveDetectorEventArgs e)
        {
            removeDrive(e.Drive);
        }

        private void ExecuteShellCommand(LogicNP.FileViewControl.ShellCommands cmd)
        {
            // Focus decides the target. With the tree focused, the command applies to the selected
            // folder node; otherwise it applies to the file list.
            if (folderView.Focused)
            {
                folderView.SelectedNode.ExecuteShellCommand(cmd);
            }
            else
            {
                if (cmd == LogicNP.FileViewControl.ShellCommands.Paste)
                {
                    // Paste targets the file list's current folder rather than the selected items,
                    // so it works with nothing selected.
                    fileView.ExecuteCmdForFolder(cmd);
                }
                else
                {
                    fileView.ExecuteCmdForAllSelected(cmd);
                }
            }
        }

        private void menuThumbnailsStyle_Click(object sender, EventArgs e)
        {
            fileView.ViewStyle = LogicNP.FileViewControl.ViewStyles.Thumbnails;
            checkMenuViewStyle(this.menuThumbnailsStyle);
        }

        private void menuIconStyle_Click(object sender, EventArgs e)
        {
            fileView.ViewStyle = LogicNP.FileViewControl.ViewStyles.Large_Icons;
            checkMenuViewStyle(this.menuIconStyle);
        }

        private void menuListStyle_Click(object sender, EventArgs e)
        {
            fileView.ViewStyle = LogicNP.FileViewControl.ViewStyles.List;
            checkMenuViewStyle(this.menuListStyle);
        }

        private void menuReportStyle_Click(object sender, EventArgs e)
        {
            fileView.ViewStyle = LogicNP.FileViewControl.ViewStyles.Details;
            checkMenuViewStyle(this.menuReportStyle);
        }

        /// <summary>
        /// Checks only the item passed in and unchecks the other three, which keeps the four style
        /// entries acting as a radio group.
        /// </summary>
        private void checkMenuViewStyle(MenuItem m)
        {
            menuThumbnailsStyle.Checked = m == menuThumbnailsStyle;
            menuIconStyle.Checked = m == menuIconStyle;
            menuListStyle.Checked = m == menuListStyle;
            menuReportStyle.Checked = m == menuReportStyle;
        }

        private void folderView_BeforeShellCommandExecute(object sender, LogicNP.FolderViewControl.BeforeShellCommandExecuteEventArgs e)
        {
            // Only "delete" is intercepted here; every other shell command from the tree runs
            // normally.
            switch (e.CommandStr)
            {
                case "delete":
                    handleFolderViewDelete(e);
                    break;
            }
        }

        private void handleFolderViewDelete(LogicNP.FolderViewControl.BeforeShellCommandExecuteEventArgs e)
        {
            if (MessageBox.Show(this, "Are you sure you want to permanently delete the folder '" + Path.GetFileName(e.Node.Path) +
            "' and all its contents?\nCAUTION: This operation cannot be undone!", "Confirm Folder Delete",
            MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                try
                {
                    // The directory is deleted recursively first. The tree node is removed only if
                    // that succeeds, so a failed delete leaves the tree unchanged.
                    Directory.Delete(e.Node.Path, true);
                    e.Node.Delete();
                }
                catch (UnauthorizedAccessException)
                {
                    MessageBox.Show(this, "You don't have permission to delete the folder '" + Path.GetFileName(e.Node.Path) + "'.", "Deletion Error");
                }
                catch (Exception)
                {
                    MessageBox.Show(this, "Failed to delete the folder '" + Path.GetFileName(e.Node.Path) + "'.", "Deletion Error");
                }
            }

            // The command is cancelled whether the user confirmed or not, so the shell's own
            // delete never follows this handler.
            e.Cancel = true;
        }


        private void fileView_BeforeShellCommandExecute(object sender, LogicNP.FileViewControl.BeforeShellCommandExecuteEventArgs e)
        {
            // The view commands from the file list's context menu only resync the main menu check
            // marks. They return without cancelling, so the control still applies the style
            // itself.
            switch (e.CommandStr)
            {
                case "&Thumbnails":
                    checkMenuViewStyle(this.menuThumbnailsStyle);
                    return;
                case "Icons":
                    checkMenuViewStyle(this.menuIconStyle);
                    return;
                case "&List":
                    checkMenuViewStyle(this.menuListStyle);
                    return;
                case "&Details":
                    checkMenuViewStyle(this.menuReportStyle);
                    return;

                case "delete":
                    handleFileViewDelete(e);
                    break;
            }
        }

        private void handleFileViewDelete(LogicNP.FileViewControl.BeforeShellCommandExecuteEventArgs e)
        {
            // With several items selected, one prompt that quotes the count covers them all.
            // Otherwise the prompt names the single folder or file.
            if (fileView.SelectedCount > 1)
            {
                if (MessageBox.Show(this, "Are you sure you want to permanently delete these " + fileView.SelectedCount +
                    " items?\nCAUTION: This operation cannot be undone!", "Confirm Multiple File Delete",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                {
                    foreach (ListItem item in fileView.SelectedItems)
                    {
                        DeleteFileViewSelectedItems();
                    }
                }
            }
            else
            {
                ListItem item = fileView.FirstSelectedItem;
                if (item.IsFolder())
                {
                    if (MessageBox.Show(this, "Are you sure you want to permanently delete the folder '" + Path.GetFileName(item.Path) +
                        "'and all its contents?\nCAUTION: This operation cannot be undone!", "Confirm Folder Delete",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                    {
                        DeleteFileViewSelectedItems();
                    }
                }
                else if (MessageBox.Show(this, "Are you sure you want to permanently delete the file '" + Path.GetFileName(item.Path) +
                    "'?", "Confirm File Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                {
                    DeleteFileViewSelectedItems();
                }
            }

            // As in the tree handler, the shell delete is always cancelled because the deletion
            // has already been done here.
            e.Cancel = true;
        }

        private void DeleteFileViewSelectedItems()
        {
            try
            {
                // Each pass takes the first selected item. A successful delete removes it from the
                // list, so the loop ends when nothing remains selected.
                while (fileView.SelectedCount > 0)
                {
                    ListItem item = fileView.FirstSelectedItem;
                    var path = item.Path;
                    try
                    {
                        if (item.IsFolder())
                        {
                            Directory.Delete(path, true);
                            // After a directory is removed, the tree is refreshed so it stops
                            // showing that folder.
                            folderView.RefreshTree();
                        }
                        else
                        {
                            File.Delete(path);
                        }
                        item.Delete();
                    }
                    catch (UnauthorizedAccessException)
                    {
                        var type = (item.IsFolder() ? "folder" : "file");
                        // The count still includes the failing item, so a value above 1 means
                        // other items are still waiting and the user may skip this one.
                        if (fileView.SelectedCount > 1)
                        {
                            if (MessageBox.Show(this, "You don't have permission to delete the " + type + " '" + Path.GetFileName(path) +
                                "'. Continue?", "Deletion Error",
                                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != System.Windows.Forms.DialogResult.Yes)
                            {
                                throw;
                            }
                            // Deselecting the failed item lets the next pass move on. Without it,
                            // FirstSelectedItem would return the same item again and the loop
                            // would never end.
                            item.Selected = false;
                        }
                        else
                        {
                            MessageBox.Show(this, "You don't have permission to delete the " + type + " '" +
                                Path.GetFileName(path) + "'.", "Deletion Error");
                            // With no other items left, the rethrow goes to the outer catch, which
                            // ends the operation without a further message.
                            throw;
                        }
                    }
                    catch (Exception)
                    {
                        var type = (item.IsFolder() ? "folder" : "file");

                        if (fileView.SelectedCount > 1)
                        {
                            if (MessageBox.Show(this, "Failed to delete the " + type + " '" + Path.GetFileName(path) +
                                "'. Continue?",
                                "Deletion Error", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != System.Windows.Forms.DialogResult.Yes)
                            {
                                // Choosing No rethrows to the outer empty catch, which stops the
                                // loop and leaves the remaining items selected and undeleted.
                                throw;
                            }
                            item.Selected = false;
                        }
                        else
                        {
                            MessageBox.Show(this, "Failed to delete the " + type + " '" + Path.GetFileName(path) + "'.", "Deletion Error");
                            throw;
                        }
                    }
                }
            }

            catch (Exception)
            {
            }
        }


        private void folderView_PopupContextMenu(object sender, LogicNP.FolderViewControl.PopupContextMenuEventArgs e)
        {
            bool delete_cut_paste_copy_state = false;
            bool root = (e.Node.Parent == null);
            // The loop runs from the last item to the first, so removing item i does not shift the
            // indexes still to be visited.
            for (int i = e.ShellMenu.ItemCount - 1; i >= 0; i--)
            {
                LogicNP.FolderViewControl.ShellMenuItem item = e.ShellMenu.GetItem(i);
                var command = item.CommandStr;
                switch (command)
                {
                    case "":
                        // An item with an empty command survives only if a delete, copy or paste
                        // item was kept below it since the last surviving one. This removes
                        // separators that would border nothing.
                        if (!delete_cut_paste_copy_state)
                        {
                            e.ShellMenu.RemoveItem(i);
                        }
                        else
                        {
                            delete_cut_paste_copy_state = false;
                        }
                        break;
                    case "delete":
                        delete_cut_paste_copy_state = true;
                        break;

                    case "cut":
                        // Root folders keep no Cut entry. Cut does not set the flag, so it alone
                        // does not keep the separator above it.
                        if (root)
                        {
                            e.ShellMenu.RemoveItem(i);
                        }
                        break;
                    case "paste":
                    case "copy":
                        delete_cut_paste_copy_state = true;
                        break;

                    // Every command not listed above is removed from the tree's menu.
                    default:
                        e.ShellMenu.RemoveItem(i);
                        break;
                }
            }

            if (e.Node.Expanded)
            {
                // The Expand/Collapse entry goes to the top, and its caption must match the
                // strings tested in folderView_CustomContextMenuItemSelect.
                e.ShellMenu.InsertItem("Collapse", 0);
            }
            else
            {
                e.ShellMenu.InsertItem("Expand", 0);
                if (!e.Node.HasChildren)
                {
                    // Expand is shown but disabled for a collapsed node that has no children.
                    e.ShellMenu.GetItem(0).Enabled = false;
                }
            }
        }

        private void folderView_CustomContextMenuItemSelect(object sender, FolderViewCustomContextMenuItemSelectEventArgs e)
        {
            if (e.Caption == "Expand")
            {
                e.Node.Expanded = true;
            }
            else if (e.Caption == "Collapse")
            {
                e.Node.Expanded = false;
            }
        }

        private void fileView_PopupContextMenu(object sender, LogicNP.FileViewControl.PopupContextMenuEventArgs e)
        {
            processFileContextMenu(e.ShellMenu);
        }


        private void fileView_FileViewDragStart(object sender, FileViewDragStartEventArgs e)
        {
            // A drag whose KeyState has the 2 bit set is cancelled before it starts.
            if ((e.KeyState & 2) != 0)
            {
                e.Cancel = true;
            }
        }

        private void folderView_FolderViewDragStart(object sender, FolderViewDragStartEventArgs e)
        {
            // The same test applies in the tree, and a root node (no parent) can never be dragged.
            if ((e.KeyState & 2) != 0 || e.Node.Parent == null)
            {
                e.Cancel = true;
            }
        }

        private void processFileContextMenu(LogicNP.FileViewControl.ShellContextMenu shellMenu)
        {
            bool delete_cut_paste_copy_state = false;
            // The same backward filter as the tree menu is used, with a larger keep list. This
            // method also calls itself for the "New" submenu, and each call has its own separator
            // flag.
            for (int i = shellMenu.ItemCount - 1; i >= 0; i--)
            {
                LogicNP.FileViewControl.ShellMenuItem item = shellMenu.GetItem(i);
                var command = item.CommandStr;
                var caption = item.Caption;

                switch (command)
                {
                    case "":
                        // Items with an empty command are either submenus or separators. Submenus
                        // are kept only for the captions listed below, and all others are removed.
                        if (item.HasSubMenu)
                        {
                            switch (caption)
                            {
                                case "&View":
                                case "Arrange &Icons By":
                                    // This continue applies to the for loop. Kept submenus are
                                    // left untouched and do not change the separator flag.
                                    continue;

                                case "New":
                                    // Only the "New" submenu is filtered with these same rules
                                    // before being kept.
                                    processFileContextMenu(item.SubMenu);
                                    continue;
                            }
                            shellMenu.RemoveItem(i);
                        }
                        else
                        {
                            if (!delete_cut_paste_copy_state)
                            {
                                shellMenu.RemoveItem(i);
                            }
                            else
                            {
                                delete_cut_paste_copy_state = false;
                            }
                        }
                        break;

                    case "cut":
                    case "copy":
                    case "delete":
                    case "rename":
                    case "Re&fresh":
                    case "New Folder":
                        delete_cut_paste_copy_state = true;
                        break;

                    case "paste":
                        delete_cut_paste_copy_state = true;
                        break;

                    default:
                        shellMenu.RemoveItem(i);
                        break;
                }
            }

            // make sure there isn't just a separator as the first item in the menu
            if (shellMenu.ItemCount > 0 &&
                shellMenu.GetItem(0).Separator)
            {
                // The backward pass keeps a separator whenever a kept item lies below it, so one
                // at the very top can still survive and is removed here.
                shellMenu.RemoveItem(0);
            }
        }

        private void menuAdvanced_Click(object sender, EventArgs e)
        {
            unlockAdvancedMode();
        }

        private void menuRestoreVerifyXml_Click(object sender, EventArgs e)
        {
            // Nothing happens, not even a message, when Verify.xml is absent.
            if(File.Exists(VQCDir + "Verify.xml"))
            {
                var backup = VQCDir + "Verify.xml";
                // The UTC time is inserted before the extension, giving a backup name such as
                // Verify<yyyy-MM-ddTHH-mm-ss>.xml. Hyphens stand in for colons because Windows
                // file names cannot contain colons.
                var file = backup.Replace(
                    ".xml", 
                    String.Format("{0}.xml", DateTime.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH-mm-ss")));

                try
                {
                    // File.Move throws if a backup with the same second-resolution name already
                    // exists. The error is reported and the current file stays in place.
                    File.Move(VQCDir + "Verify.xml", file);

                    string defaultXml = Application.StartupPath + DefaultXmlFile;
                    // If the default file is missing, the current file has still been moved aside
                    // and the success message is still shown.
                    if (File.Exists(defaultXml))
                    {
                        File.Copy(defaultXml, VQCDir + "Verify.xml");
                    }

                    MessageBox.Show("Default configuration restored",
                        "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(String.Format("Restore failed: {0}", ex.Message),
                        "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void unlockAdvancedMode()
        {
            if (AdvancedMode)
            {
                return;
            }

            AccessCodeEntryForm dlg = new AccessCodeEntryForm();
            // Advanced mode is set only when the dialog returns OK. Any other result leaves it
            // false.
            AdvancedMode = (dlg.ShowDialog() == DialogResult.OK);

            // The roots are rebuilt in both cases, so the advanced folders appear only after a
            // successful unlock.
            AddRootFolders();
        }

        public bool AdvancedMode { get; set; }

        private void menuClose_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        private void menuCut_Click(object sender, EventArgs e)
        {
            ExecuteShellCommand(LogicNP.FileViewControl.ShellCommands.Cut);
        }

        private void menuCopy_Click(object sender, EventArgs e)
        {
            ExecuteShellCommand(LogicNP.FileViewControl.ShellCommands.Copy);
        }

        private void menuPaste_Click(object sender, EventArgs e)
        {
            ExecuteShellCommand(LogicNP.FileViewControl.ShellCommands.Paste);
        }

        private void menuRefresh_Click(object sender, EventArgs e)
        {
            // After the tree is refreshed, the roots are rebuilt and the file list is pointed back
            // at the tree's current selection.
            folderView.RefreshView();
            AddRootFolders();
            fileView.CurrentFolder = folderView.SelectedNode.Path;
        }


        private void folderView_BeforeSelect(object sender, FolderViewCancelEventArgs e)
        {
            // A folder that no longer exists, such as one on a drive that was pulled out, cannot
            // be selected. Its drive roots are then pruned.
            if (!Directory.Exists(e.Node.Path))
            {
                e.Cancel = true;
                cleanupRemovableDrives();
            }
        }

        private void folderView_AfterSelect(object sender, FolderViewEventArgs e)
        {
            this.Text = e.Node.DisplayName;
        }

        private void AddRootFolders()
        {
            // Only the tracking list is cleared here; the tree's nodes are replaced through the
            // RootFolder and AddRootNode calls below.
            rootNodes.Clear();

            // The order sets the tree layout: Config and Archive first, then the advanced folders,
            // then removable drives.
            addBasicViewFolders();

            if (AdvancedMode)
            {
                addAdvancedViewFolders();
            }

            addRemovableDrives();
        }

        private void addRemovableDrives()
        {
            DriveInfo[] allDrives = DriveInfo.GetDrives();

            foreach (DriveInfo d in allDrives)
            {
                // Drives that are not ready, such as an empty card reader, are skipped until a
                // later rebuild or arrival event.
                if (d.IsReady && isRemovableDrive(d))
                {
                    rootNodes.Add(folderView.AddRootNode(d.Name));
                }
            }
        }

        private bool isRemovableDrive(DriveInfo d)
        {
            // Network and removable drives always count as removable.
            if (d.DriveType == DriveType.Network || d.DriveType == DriveType.Removable)
            {
                return true;
            }

            // A fixed disk counts as removable only if its letter comes after D. For example, C:\
            // and D:\ give false while E:\ gives true. Drive types not listed here, such as
            // optical drives, give false.
            if (d.DriveType == DriveType.Fixed && d.Name[0] > 'D')
            {
                return true;
            }

            return false;
        }

        private void cleanupRemovableDrives()
        {
            DriveInfo[] allDrives = DriveInfo.GetDrives();

            foreach (DriveInfo d in allDrives)
            {
                // Drives that count as removable but are no longer ready have their tree roots
                // removed, matched on the root path such as E:\.
                if (!d.IsReady && isRemovableDrive(d))
                {
                    removeDrive(d.RootDirectory.FullName);
                }
            }
        }

        private void addBasicViewFolders()
        {
            try
            {
                // The folders are created if missing, so their roots can always be added when the
                // drive is reachable.
                if (!Directory.Exists(VQCDir + "Config"))
                {
                    Directory.CreateDirectory(VQCDir + "Config");
                }

                if (!Directory.Exists(VQCDir + "Archive"))
                {
                    Directory.CreateDirectory(VQCDir + "Archive");
                }

                // The code takes SelectedNode, read right after RootFolder is assigned, as the
                // Config root node and records it.
                folderView.RootFolder = VQCDir + "Config";
                rootNodes.Add(folderView.SelectedNode);
                rootNodes.Add(folderView.AddRootNode(VQCDir + "Archive"));
            }
            catch (Exception)
            {
                MessageBox.Show(this, "Unable to access configuration folders. Please contact Lorlerix help desk.",
                    "Configuration Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                // Any failure here, such as a missing D: drive, closes the form after the message.
                Close();
            }
        }

        private void addAdvancedViewFolders()
        {
            try
            {
                if (!Directory.Exists(VQCDir + "Demo"))
                {
                    Directory.CreateDirectory(VQCDir + "Demo");
                }

                if (!Directory.Exists(VQCDir + "Vessel"))
                {
                    Directory.CreateDirectory(VQCDir + "Vessel");
                }

                if (!Directory.Exists(VQCDir + "MSS"))
                {
                    Directory.CreateDirectory(VQCDir + "MSS");
                }

                rootNodes.Add(folderView.AddRootNode(VQCDir + "Demo"));
                rootNodes.Add(folderView.AddRootNode(VQCDir + "Vessel"));
                rootNodes.Add(folderView.AddRootNode(VQCDir + "MSS"));
            }
            catch (Exception)
            {
                MessageBox.Show(this, "Unable to access advanced folders. Please contact Lorlerix help desk.",
                    "Configuration Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                // Turning advanced mode off before rebuilding stops the nested AddRootFolders call
                // from reaching this method again, which ends the recursion.
                AdvancedMode = false;
                AddRootFolders();
            }
        }
    }
}
