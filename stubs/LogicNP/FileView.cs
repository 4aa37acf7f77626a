// Stand-in for the LogicNP FileView control: a ListView that lists the files and folders of
// CurrentFolder, runs the shell commands (cut, copy, paste, delete, rename, new folder, view
// styles) after raising BeforeShellCommandExecute, and offers them in a context menu the program
// may trim through PopupContextMenu.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using LogicNP.Shell;

namespace LogicNP.FileViewControl
{
    public enum ShellCommands { Cut, Copy, Paste }

    public enum ViewStyles { Thumbnails, Large_Icons, List, Details }

    public class ShellMenuItem : MenuItemBase
    {
        public ShellContextMenu SubMenu { get; internal set; }
        public bool HasSubMenu { get { return SubMenu != null; } }
    }

    public class ShellContextMenu : MenuBase<ShellMenuItem>
    {
        internal ShellMenuItem AddSubMenu(string caption, ShellContextMenu subMenu)
        {
            ShellMenuItem item = Add("", caption);
            item.SubMenu = subMenu;
            return item;
        }
    }

    public class BeforeShellCommandExecuteEventArgs : EventArgs
    {
        public BeforeShellCommandExecuteEventArgs(string command) { CommandStr = command; }
        public string CommandStr { get; private set; }
        public bool Cancel { get; set; }
    }

    public class PopupContextMenuEventArgs : EventArgs
    {
        public PopupContextMenuEventArgs(ShellContextMenu menu) { ShellMenu = menu; }
        public ShellContextMenu ShellMenu { get; private set; }
    }

    public class FileViewDragStartEventArgs : EventArgs
    {
        public FileViewDragStartEventArgs(int keyState) { KeyState = keyState; }
        /// <summary>Mouse buttons of the drag: 1 left, 2 right.</summary>
        public int KeyState { get; private set; }
        public bool Cancel { get; set; }
    }

    public delegate void BeforeShellCommandExecuteHandler(object sender, BeforeShellCommandExecuteEventArgs e);
    public delegate void PopupContextMenuEventHandler(object sender, PopupContextMenuEventArgs e);
    public delegate void FileViewDragStartEventHandler(object sender, FileViewDragStartEventArgs e);

    /// <summary>
    /// One listed file or folder.
    /// </summary>
    public class ListItem : ListViewItem
    {
        internal ListItem(FileSystemInfo info)
            : base(info.Name)
        {
            Path = info.FullName;
            bool folder = info is DirectoryInfo;
            SubItems.Add(folder ? "" : ((FileInfo)info).Length.ToString("N0"));
            SubItems.Add(folder ? "File Folder" : info.Extension.TrimStart('.').ToUpperInvariant() + " File");
            SubItems.Add(info.LastWriteTime.ToString("g"));
        }

        public string Path { get; private set; }

        public bool IsFolder()
        {
            return Directory.Exists(Path);
        }

        /// <summary>
        /// Takes the item out of the list (the file itself is not touched).
        /// </summary>
        public void Delete()
        {
            Remove();
        }
    }

    public class FileView : ListView
    {
        private string currentFolder;
        private ViewStyles viewStyle = ViewStyles.Details;

        public FileView(IContainer container)
        {
            container.Add(this);
            FullRowSelect = true;
            Columns.Add("Name", 200);
            Columns.Add("Size", 80, HorizontalAlignment.Right);
            Columns.Add("Type", 100);
            Columns.Add("Date Modified", 120);
            View = View.Details;
        }

        public event BeforeShellCommandExecuteHandler BeforeShellCommandExecute;
        public event PopupContextMenuEventHandler PopupContextMenu;
        public event FileViewDragStartEventHandler FileViewDragStart;

        /// <summary>Whether double-clicking a file opens it.</summary>
        public bool AllowFileExecution { get; set; }

        public ViewStyles ViewStyle
        {
            get { return viewStyle; }
            set
            {
                viewStyle = value;
                // In this stub, Thumbnails gives the same large-icon view as Large_Icons. The
                // LogicNP control shows image thumbnails in that style.
                View = value == ViewStyles.Details ? View.Details : value == ViewStyles.List ? View.List : View.LargeIcon;
            }
        }

        /// <summary>
        /// The folder listed: its folders first, then its files, each by name.
        /// </summary>
        public string CurrentFolder
        {
            get { return currentFolder; }
            set
            {
                currentFolder = value;
                RefreshList();
            }
        }

        public int SelectedCount { get { return SelectedItems.Count; } }

        public ListItem FirstSelectedItem
        {
            get { return SelectedItems.Count > 0 ? (ListItem)SelectedItems[0] : null; }
        }

        /// <summary>Runs cmd on CurrentFolder itself (paste: into it).</summary>
        public void ExecuteCmdForFolder(ShellCommands cmd)
        {
            Execute(CommandString(cmd), new List<string> { currentFolder }, currentFolder);
        }

        /// <summary>Runs cmd on the selected items (paste: into the selected folder).</summary>
        public void ExecuteCmdForAllSelected(ShellCommands cmd)
        {
            ListItem first = FirstSelectedItem;
            Execute(CommandString(cmd), SelectedPaths(), first != null && first.IsFolder() ? first.Path : currentFolder);
        }

        private static string CommandString(ShellCommands cmd)
        {
            return cmd.ToString().ToLowerInvariant();
        }

        private List<string> SelectedPaths()
        {
            List<string> paths = new List<string>();
            foreach (ListItem item in SelectedItems)
                paths.Add(item.Path);
            return paths;
        }

        private void RefreshList()
        {
            BeginUpdate();
            Items.Clear();
            if (currentFolder != null && Directory.Exists(currentFolder))
            {
                DirectoryInfo folder = new DirectoryInfo(currentFolder);
                List<FileSystemInfo> entries = new List<FileSystemInfo>(folder.GetDirectories());
                entries.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
                List<FileSystemInfo> files = new List<FileSystemInfo>(folder.GetFiles());
                files.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
                entries.AddRange(files);
                foreach (FileSystemInfo entry in entries)
                    Items.Add(new ListItem(entry));
            }
            EndUpdate();
        }

        /// <summary>
        /// Raises BeforeShellCommandExecute, then (unless cancelled) runs the command on paths;
        /// paste goes into pasteFolder.
        /// </summary>
        private void Execute(string command, List<string> paths, string pasteFolder)
        {
            BeforeShellCommandExecuteEventArgs args = new BeforeShellCommandExecuteEventArgs(command);
            if (BeforeShellCommandExecute != null)
                BeforeShellCommandExecute(this, args);
            if (args.Cancel)
                return;
            switch (command)
            {
                case "cut": ShellOperations.SetClipboard(paths, true); return;
                case "copy": ShellOperations.SetClipboard(paths, false); return;
                case "paste": ShellOperations.Paste(pasteFolder); break;
                case "delete": paths.ForEach(ShellOperations.Delete); break;
                case "rename":
                    if (FirstSelectedItem != null)
                    {
                        LabelEdit = true;
                        FirstSelectedItem.BeginEdit();
                    }
                    return;
                case "properties": ShellOperations.Properties(paths.Count > 0 ? paths[0] : currentFolder); return;
                case "New Folder": ShellOperations.NewFolder(currentFolder); break;
                case "&Thumbnails": ViewStyle = ViewStyles.Thumbnails; return;
                case "Icons": ViewStyle = ViewStyles.Large_Icons; return;
                case "&List": ViewStyle = ViewStyles.List; return;
                case "&Details": ViewStyle = ViewStyles.Details; return;
            }
            RefreshList();
        }

        protected override void OnAfterLabelEdit(LabelEditEventArgs e)
        {
            base.OnAfterLabelEdit(e);
            LabelEdit = false;
            ListItem item = (ListItem)Items[e.Item];
            if (e.Label == null || e.Label == item.Text)
                return;
            string target = Path.Combine(Path.GetDirectoryName(item.Path), e.Label);
            if (item.IsFolder())
                Directory.Move(item.Path, target);
            else
                File.Move(item.Path, target);
            BeginInvoke(new Action(RefreshList));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Delete && SelectedItems.Count > 0)
                Execute("delete", SelectedPaths(), currentFolder);
            else if (e.Control && e.KeyCode == Keys.X)
                ExecuteCmdForAllSelected(ShellCommands.Cut);
            else if (e.Control && e.KeyCode == Keys.C)
                ExecuteCmdForAllSelected(ShellCommands.Copy);
            else if (e.Control && e.KeyCode == Keys.V)
                ExecuteCmdForFolder(ShellCommands.Paste);
            else if (e.KeyCode == Keys.F5)
                RefreshList();
        }

        protected override void OnItemActivate(EventArgs e)
        {
            base.OnItemActivate(e);
            ListItem item = FirstSelectedItem;
            if (item == null)
                return;
            if (item.IsFolder())
                CurrentFolder = item.Path;
            else if (AllowFileExecution)
                Process.Start(item.Path);
        }

        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            base.OnItemDrag(e);
            FileViewDragStartEventArgs args = new FileViewDragStartEventArgs(e.Button == MouseButtons.Right ? 2 : 1);
            if (FileViewDragStart != null)
                FileViewDragStart(this, args);
            if (!args.Cancel)
                DoDragDrop(new DataObject(DataFormats.FileDrop, SelectedPaths().ToArray()), DragDropEffects.Copy | DragDropEffects.Move);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button != MouseButtons.Right)
                return;
            ShellContextMenu menu = BuildMenu();
            if (PopupContextMenu != null)
                PopupContextMenu(this, new PopupContextMenuEventArgs(menu));
            List<string> paths = SelectedPaths();
            ShellOperations.Show(this, menu, item => item.SubMenu, item => Execute(item.CommandStr, paths, currentFolder));
        }

        private ShellContextMenu BuildMenu()
        {
            ShellContextMenu menu = new ShellContextMenu();
            if (SelectedItems.Count == 0)
            {
                ShellContextMenu view = new ShellContextMenu();
                foreach (string style in new[] { "&Thumbnails", "Icons", "&List", "&Details" })
                    view.Add(style, style);
                menu.AddSubMenu("&View", view);
                menu.Add("Re&fresh", "Re&fresh");
                menu.AddSeparator();
                menu.Add("paste", "&Paste");
                menu.AddSeparator();
                ShellContextMenu create = new ShellContextMenu();
                create.Add("New Folder", "&Folder");
                menu.AddSubMenu("New", create);
            }
            else
                ShellOperations.AddCommonItems(menu);
            return menu;
        }
    }
}
