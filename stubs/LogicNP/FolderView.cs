// Stand-in for the LogicNP FolderView control: a TreeView of folders. Each root node is a folder
// given by RootFolder or AddRootNode; subfolders are read when a node is expanded. Selecting a node
// shows its folder in the linked FileView. Shell commands (cut, copy, paste, delete, rename,
// properties) run after BeforeShellCommandExecute, and the right-click menu can be trimmed or
// extended through PopupContextMenu / CustomContextMenuItemSelect.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using LogicNP.FileViewControl;
using LogicNP.Shell;

namespace LogicNP.FolderViewControl
{
    public class ShellMenuItem : MenuItemBase
    {
    }

    public class ShellContextMenu : MenuBase<ShellMenuItem>
    {
    }

    public class FolderViewEventArgs : EventArgs
    {
        public FolderViewEventArgs(FOVTreeNode node) { Node = node; }
        public FOVTreeNode Node { get; private set; }
    }

    public class FolderViewCancelEventArgs : FolderViewEventArgs
    {
        public FolderViewCancelEventArgs(FOVTreeNode node) : base(node) { }
        public bool Cancel { get; set; }
    }

    public class BeforeShellCommandExecuteEventArgs : FolderViewCancelEventArgs
    {
        public BeforeShellCommandExecuteEventArgs(FOVTreeNode node, string command) : base(node) { CommandStr = command; }
        public string CommandStr { get; private set; }
    }

    public class PopupContextMenuEventArgs : FolderViewEventArgs
    {
        public PopupContextMenuEventArgs(FOVTreeNode node, ShellContextMenu menu) : base(node) { ShellMenu = menu; }
        public ShellContextMenu ShellMenu { get; private set; }
    }

    public class FolderViewCustomContextMenuItemSelectEventArgs : FolderViewEventArgs
    {
        public FolderViewCustomContextMenuItemSelectEventArgs(FOVTreeNode node, string caption) : base(node) { Caption = caption; }
        public string Caption { get; private set; }
    }

    public class FolderViewDragStartEventArgs : FolderViewCancelEventArgs
    {
        public FolderViewDragStartEventArgs(FOVTreeNode node, int keyState) : base(node) { KeyState = keyState; }
        /// <summary>Mouse buttons of the drag: 1 left, 2 right.</summary>
        public int KeyState { get; private set; }
    }

    public delegate void BeforeSelectHandler(object sender, FolderViewCancelEventArgs e);
    public delegate void AfterSelectHandler(object sender, FolderViewEventArgs e);
    public delegate void BeforeShellCommandExecuteHandler(object sender, BeforeShellCommandExecuteEventArgs e);
    public delegate void PopupContextMenuEventHandler(object sender, PopupContextMenuEventArgs e);
    public delegate void CustomContextMenuItemSelectHandler(object sender, FolderViewCustomContextMenuItemSelectEventArgs e);
    public delegate void FolderViewDragStartEventHandler(object sender, FolderViewDragStartEventArgs e);

    /// <summary>
    /// One folder in the tree.
    /// </summary>
    public class FOVTreeNode : TreeNode
    {
        internal FOVTreeNode(string path)
        {
            Path = path;
            string trimmed = path.TrimEnd('\\', '/');
            DisplayName = trimmed.Substring(trimmed.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            if (DisplayName == "")
                DisplayName = path;
            Text = DisplayName;
        }

        public string Path { get; private set; }
        public string DisplayName { get; private set; }
        public new FOVTreeNode Parent { get { return base.Parent as FOVTreeNode; } }

        public bool Expanded
        {
            get { return IsExpanded; }
            set { if (value) Expand(); else Collapse(); }
        }

        /// <summary>Whether the folder has subfolders.</summary>
        public bool HasChildren
        {
            get
            {
                try { return Directory.GetDirectories(Path).Length > 0; }
                catch (Exception) { return false; }
            }
        }

        /// <summary>Takes the node out of the tree (the folder itself is not touched).</summary>
        public void Delete()
        {
            Remove();
        }

        public void ExecuteShellCommand(ShellCommands cmd)
        {
            FolderView view = TreeView as FolderView;
            if (view != null)
                view.Execute(this, cmd.ToString().ToLowerInvariant());
        }

        /// <summary>Reads the subfolders again (a placeholder child marks unread ones).</summary>
        internal void Fill(bool query)
        {
            Nodes.Clear();
            string[] folders;
            try { folders = Directory.GetDirectories(Path); }
            catch (Exception) { return; }
            Array.Sort(folders, StringComparer.OrdinalIgnoreCase);
            foreach (string folder in folders)
            {
                FOVTreeNode child = new FOVTreeNode(folder);
                if (!query || child.HasChildren)
                    child.Nodes.Add(new TreeNode());
                Nodes.Add(child);
            }
        }

        internal bool Unread { get { return Nodes.Count == 1 && !(Nodes[0] is FOVTreeNode); } }
    }

    public class FolderView : TreeView
    {
        public FolderView()
        {
            HideSelection = false;
            // In this stub, the starting root is the desktop folder on disk, a plain file-system
            // path. The LogicNP control starts at the shell's Desktop namespace, which also holds
            // virtual folders.
            string start = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            RootFolder = Directory.Exists(start) ? start : Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        }

        public new event BeforeSelectHandler BeforeSelect;
        public new event AfterSelectHandler AfterSelect;
        public event BeforeShellCommandExecuteHandler BeforeShellCommandExecute;
        public event PopupContextMenuEventHandler PopupContextMenu;
        public event CustomContextMenuItemSelectHandler CustomContextMenuItemSelect;
        public event FolderViewDragStartEventHandler FolderViewDragStart;

        public bool AllowNodeRenaming { get { return LabelEdit; } set { LabelEdit = value; } }
        public bool HasLinesAtRoot { get { return ShowRootLines; } set { ShowRootLines = value; } }
        /// <summary>Whether nodes get an expand mark only when their folder has subfolders.</summary>
        public bool QueryHasSubFolders { get; set; }

        /// <summary>The file view that shows the selected folder.</summary>
        public FileView FileView { get; set; }

        public new FOVTreeNode SelectedNode
        {
            get { return base.SelectedNode as FOVTreeNode; }
            set { base.SelectedNode = value; }
        }

        /// <summary>
        /// Setting it empties the tree, makes the folder its only root and selects it.
        /// </summary>
        public string RootFolder
        {
            get { return Nodes.Count > 0 ? ((FOVTreeNode)Nodes[0]).Path : null; }
            set
            {
                Nodes.Clear();
                SelectedNode = AddRootNode(value);
            }
        }

        public FOVTreeNode AddRootNode(string path)
        {
            return AddRootNode(path, -1);
        }

        /// <summary>Adds a root at index (-1: after the others).</summary>
        public FOVTreeNode AddRootNode(string path, int index)
        {
            FOVTreeNode node = new FOVTreeNode(path);
            node.Nodes.Add(new TreeNode());
            if (index < 0 || index >= Nodes.Count)
                Nodes.Add(node);
            else
                Nodes.Insert(index, node);
            return node;
        }

        /// <summary>Reads the subfolders of every opened node again.</summary>
        public void RefreshTree()
        {
            foreach (TreeNode root in Nodes)
                Refresh((FOVTreeNode)root);
        }

        /// <summary>Refreshes the tree and the linked file view.</summary>
        public void RefreshView()
        {
            RefreshTree();
            if (FileView != null && SelectedNode != null)
                FileView.CurrentFolder = SelectedNode.Path;
        }

        private void Refresh(FOVTreeNode node)
        {
            if (node.Unread)
                return;
            List<string> open = new List<string>();
            foreach (TreeNode child in node.Nodes)
            {
                if (child.IsExpanded)
                    open.Add(((FOVTreeNode)child).Path);
            }
            node.Fill(QueryHasSubFolders);
            foreach (TreeNode child in node.Nodes)
            {
                if (open.Contains(((FOVTreeNode)child).Path))
                {
                    child.Expand();
                    Refresh((FOVTreeNode)child);
                }
            }
        }

        /// <summary>
        /// Raises BeforeShellCommandExecute, then (unless cancelled) runs command on node.
        /// </summary>
        internal void Execute(FOVTreeNode node, string command)
        {
            BeforeShellCommandExecuteEventArgs args = new BeforeShellCommandExecuteEventArgs(node, command);
            if (BeforeShellCommandExecute != null)
                BeforeShellCommandExecute(this, args);
            if (args.Cancel)
                return;
            switch (command)
            {
                case "cut": ShellOperations.SetClipboard(new[] { node.Path }, true); return;
                case "copy": ShellOperations.SetClipboard(new[] { node.Path }, false); return;
                case "paste": ShellOperations.Paste(node.Path); break;
                case "delete":
                    ShellOperations.Delete(node.Path);
                    node.Delete();
                    break;
                case "rename":
                    if (AllowNodeRenaming)
                        node.BeginEdit();
                    return;
                case "properties": ShellOperations.Properties(node.Path); return;
            }
            RefreshView();
        }

        protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
        {
            base.OnBeforeExpand(e);
            FOVTreeNode node = e.Node as FOVTreeNode;
            if (node != null && node.Unread)
                node.Fill(QueryHasSubFolders);
        }

        protected override void OnBeforeSelect(TreeViewCancelEventArgs e)
        {
            base.OnBeforeSelect(e);
            FolderViewCancelEventArgs args = new FolderViewCancelEventArgs(e.Node as FOVTreeNode);
            if (BeforeSelect != null)
                BeforeSelect(this, args);
            e.Cancel = args.Cancel;
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            FOVTreeNode node = e.Node as FOVTreeNode;
            if (FileView != null && node != null)
                FileView.CurrentFolder = node.Path;
            if (AfterSelect != null)
                AfterSelect(this, new FolderViewEventArgs(node));
        }

        protected override void OnAfterLabelEdit(NodeLabelEditEventArgs e)
        {
            base.OnAfterLabelEdit(e);
            FOVTreeNode node = (FOVTreeNode)e.Node;
            if (e.Label == null || e.Label == node.DisplayName || node.Parent == null)
            {
                e.CancelEdit = true;
                return;
            }
            Directory.Move(node.Path, Path.Combine(node.Parent.Path, e.Label));
            BeginInvoke(new Action(RefreshView));
        }

        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            base.OnItemDrag(e);
            FOVTreeNode node = e.Item as FOVTreeNode;
            FolderViewDragStartEventArgs args = new FolderViewDragStartEventArgs(node, e.Button == MouseButtons.Right ? 2 : 1);
            if (FolderViewDragStart != null)
                FolderViewDragStart(this, args);
            if (!args.Cancel && node != null)
                DoDragDrop(new DataObject(DataFormats.FileDrop, new[] { node.Path }), DragDropEffects.Copy | DragDropEffects.Move);
        }

        protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
        {
            base.OnNodeMouseClick(e);
            FOVTreeNode node = e.Node as FOVTreeNode;
            if (e.Button != MouseButtons.Right || node == null)
                return;
            ShellContextMenu menu = new ShellContextMenu();
            ShellOperations.AddCommonItems(menu);
            if (PopupContextMenu != null)
                PopupContextMenu(this, new PopupContextMenuEventArgs(node, menu));
            ShellOperations.Show(this, menu, item => null, delegate(ShellMenuItem item)
            {
                if (!item.Custom)
                    Execute(node, item.CommandStr);
                else if (CustomContextMenuItemSelect != null)
                    CustomContextMenuItemSelect(this, new FolderViewCustomContextMenuItemSelectEventArgs(node, item.Caption));
            });
        }
    }
}
