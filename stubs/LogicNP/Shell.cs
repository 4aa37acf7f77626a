// Stand-in for the LogicNP shell controls: what FolderView and FileView share - the shell context
// menu model, the menu shown from it, and the file operations behind cut, copy, paste, delete and
// "new folder" (an in-program clipboard of paths; paste copies or moves them into a folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace LogicNP.Shell
{
    public abstract class MenuItemBase
    {
        public string CommandStr { get; set; }
        public string Caption { get; set; }
        public bool Enabled { get; set; }
        public bool Separator { get; set; }
        internal bool Custom { get; set; }

        protected MenuItemBase()
        {
            CommandStr = "";
            Caption = "";
            Enabled = true;
        }
    }

    public abstract class MenuBase<TItem> where TItem : MenuItemBase, new()
    {
        internal readonly List<TItem> Items = new List<TItem>();

        public int ItemCount { get { return Items.Count; } }

        public TItem GetItem(int index)
        {
            return Items[index];
        }

        public void RemoveItem(int index)
        {
            Items.RemoveAt(index);
        }

        /// <summary>
        /// Adds an item of the program's own; choosing it raises the control's custom-item event.
        /// </summary>
        public TItem InsertItem(string caption, int index)
        {
            TItem item = new TItem();
            item.Caption = caption;
            item.Custom = true;
            Items.Insert(index, item);
            return item;
        }

        internal TItem Add(string command, string caption)
        {
            TItem item = new TItem();
            item.CommandStr = command;
            item.Caption = caption;
            Items.Add(item);
            return item;
        }

        internal void AddSeparator()
        {
            TItem item = new TItem();
            item.Separator = true;
            Items.Add(item);
        }
    }

    internal static class ShellOperations
    {
        /// <summary>
        /// In this stub, cut and copy fill a list inside the program. The LogicNP controls use the
        /// Windows clipboard, so paths cut or copied here can't be pasted in Explorer, and paths
        /// copied in Explorer can't be pasted here.
        /// </summary>
        private static List<string> clipboard = new List<string>();
        private static bool clipboardCut;

        /// <summary>
        /// The plain shell menu for files and folders; "paste" is greyed while nothing is cut or
        /// copied.
        /// </summary>
        internal static void AddCommonItems<TItem>(MenuBase<TItem> menu) where TItem : MenuItemBase, new()
        {
            menu.Add("cut", "Cu&t");
            menu.Add("copy", "&Copy");
            menu.Add("paste", "&Paste").Enabled = clipboard.Count > 0;
            menu.AddSeparator();
            menu.Add("delete", "&Delete");
            menu.Add("rename", "Rena&me");
            menu.AddSeparator();
            menu.Add("properties", "P&roperties");
        }

        internal static void SetClipboard(IEnumerable<string> paths, bool cut)
        {
            clipboard = new List<string>(paths);
            clipboardCut = cut;
        }

        /// <summary>
        /// Copies (or, after a cut, moves) the clipboard's files and folders into folder; an item
        /// of the same name there is replaced.
        /// </summary>
        internal static void Paste(string folder)
        {
            foreach (string source in clipboard)
            {
                string target = Path.Combine(folder, Path.GetFileName(source));
                if (string.Equals(Path.GetFullPath(source), Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase))
                    continue;
                if (Directory.Exists(source))
                {
                    CopyFolder(source, target);
                    if (clipboardCut)
                        Directory.Delete(source, true);
                }
                else
                {
                    File.Copy(source, target, true);
                    if (clipboardCut)
                        File.Delete(source);
                }
            }
            if (clipboardCut)
                clipboard.Clear();
        }

        internal static void Delete(string path)
        {
            if (Directory.Exists(path))
                Directory.Delete(path, true);
            else
                File.Delete(path);
        }

        internal static string NewFolder(string parent)
        {
            string path = Path.Combine(parent, "New Folder");
            for (int i = 2; Directory.Exists(path) || File.Exists(path); i++)
                path = Path.Combine(parent, "New Folder (" + i + ")");
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// In this stub, Properties shows a message box with the path, the size and the modified
        /// date. The LogicNP controls open the shell's Properties dialog.
        /// </summary>
        internal static void Properties(string path)
        {
            FileSystemInfo info = Directory.Exists(path) ? (FileSystemInfo)new DirectoryInfo(path) : new FileInfo(path);
            string size = info is FileInfo ? ((FileInfo)info).Length + " bytes\n" : "";
            MessageBox.Show(path + "\n" + size + "Modified " + info.LastWriteTime, "Properties");
        }

        private static void CopyFolder(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(source))
                CopyFolder(dir, Path.Combine(target, Path.GetFileName(dir)));
        }

        /// <summary>
        /// Shows menu at the mouse; a chosen item is handed to choose.
        /// </summary>
        internal static void Show<TItem>(Control owner, MenuBase<TItem> menu, Func<TItem, MenuBase<TItem>> subMenu, Action<TItem> choose)
            where TItem : MenuItemBase, new()
        {
            ContextMenuStrip strip = new ContextMenuStrip();
            Fill(strip.Items, menu, subMenu, choose);
            strip.Show(owner, owner.PointToClient(Control.MousePosition));
        }

        private static void Fill<TItem>(ToolStripItemCollection target, MenuBase<TItem> menu, Func<TItem, MenuBase<TItem>> subMenu, Action<TItem> choose)
            where TItem : MenuItemBase, new()
        {
            foreach (TItem item in menu.Items)
            {
                if (item.Separator)
                {
                    target.Add(new ToolStripSeparator());
                    continue;
                }
                TItem chosen = item;
                ToolStripMenuItem entry = new ToolStripMenuItem(item.Caption);
                entry.Enabled = item.Enabled;
                MenuBase<TItem> sub = subMenu(item);
                if (sub != null)
                    Fill(entry.DropDownItems, sub, subMenu, choose);
                else
                    entry.Click += delegate { choose(chosen); };
                target.Add(entry);
            }
        }
    }
}
