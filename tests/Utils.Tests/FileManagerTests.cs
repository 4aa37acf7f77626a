/*
 * Runs the file manager's main form on its own STA thread to check folder browsing, copy and cut
 * with paste, confirmed delete and the access code for the advanced view. Each test gives RunForm
 * a block that runs once the form is shown and then closes it. Any exception from the block is
 * carried back to the test thread and thrown there. Modal dialogs are answered by a WinForms timer
 * that looks for an open form by title, and menu items, buttons and list entries are found by
 * their visible text. The constructor moves the working folder to a fresh scratch folder, and
 * Dispose moves it back.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LogicNP.FileViewControl;
using LogicNP.FolderViewControl;
using Lorlerix.FileManager;
using Xunit;

namespace Utils.Tests
{
    /// <summary>
    /// Runs the file manager's main form in a scratch working folder, where its D:\Lorlerix\VQC\
    /// folders are created.
    /// </summary>
    public class FileManagerTests : IDisposable
    {
        /// <summary>
        /// The form shows these two folders as its root nodes, Config first at Nodes[0] and Archive
        /// at Nodes[1], which the tests index directly.
        /// </summary>
        private const string Config = @"D:\Lorlerix\VQC\Config";
        private const string Archive = @"D:\Lorlerix\VQC\Archive";
        private readonly string root = Path.Combine(Path.GetTempPath(), "fm" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The starting working folder is kept so that Dispose can restore it.
        /// </summary>
        private readonly string oldDirectory = Directory.GetCurrentDirectory();

        public FileManagerTests()
        {
            // xUnit makes a new instance for each test, so each test starts in an empty folder
            // with neither root present.
            Directory.CreateDirectory(root);
            Directory.SetCurrentDirectory(root);
        }

        public void Dispose()
        {
            // The working folder is restored first because the folder about to be deleted is the
            // current one.
            Directory.SetCurrentDirectory(oldDirectory);
            Directory.Delete(root, true);
        }

        private static void RunForm(Action<MainForm, FolderView, FileView> steps)
        {
            // Written on the UI thread and read only after Join, which orders the two accesses.
            Exception failure = null;
            Thread ui = new Thread(() =>
            {
                MainForm form = new MainForm();
                // Shown fires once the form is on screen. Close runs whether or not the steps
                // threw, which ends Application.Run and lets the thread finish.
                form.Shown += delegate
                {
                    try
                    {
                        steps(form, (FolderView)form.Controls.Find("folderView", true)[0], (FileView)form.Controls.Find("fileView", true)[0]);
                    }
                    catch (Exception e)
                    {
                        failure = e;
                    }
                    form.Close();
                };
                Application.Run(form);
            });
            // WinForms controls and their message loop need a single-threaded apartment.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // Join gives up after 30 s, for example when a dialog stays open and Close is never
            // reached.
            Assert.True(ui.Join(30000), "form did not close");
            if (failure != null)
                throw new Exception("Form steps failed", failure);
        }

        /// <summary>
        /// Once a dialog with the given title opens, hands it to answer (from the dialog's own loop).
        /// </summary>
        private static void WhenDialogOpens(string title, Action<Form> answer)
        {
            // A Forms timer ticks through the UI thread's message loop, so it keeps firing while a
            // modal dialog runs its own loop and can act on the dialog directly.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                // Matching on Visible skips a form that has the title but is not on screen yet.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == title && f.Visible);
                if (dialog != null)
                {
                    // Stopped before answering so that a later tick cannot answer the same dialog
                    // a second time.
                    timer.Stop();
                    answer(dialog);
                }
            };
            timer.Start();
        }

        private static void Click(Form dialog, string caption)
        {
            // Ampersands mark access keys in button text, so "&Yes" is matched as "Yes".
            AllControls(dialog).OfType<Button>().First(b => b.Text.Replace("&", "") == caption).PerformClick();
        }

        private static Control[] AllControls(Control parent)
        {
            // Walks the tree depth first with each control before its children, so dialogs' nested
            // buttons and labels are found too.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c))).ToArray();
        }

        private static string[] Listed(FileView view)
        {
            return view.Items.Cast<ListItem>().Select(i => i.Text).ToArray();
        }

        private static void Select(FileView view, string name)
        {
            view.SelectedItems.Clear();
            // First throws if no entry has that name, which fails the test.
            view.Items.Cast<ListItem>().First(i => i.Text == name).Selected = true;
            view.Focus();
        }

        private static MenuItem Menu(MainForm form, string top, string item)
        {
            MenuItem menu = form.Menu.MenuItems.Cast<MenuItem>().First(m => m.Text == top);
            return menu.MenuItems.Cast<MenuItem>().First(m => m.Text == item);
        }

        [Fact]
        public void BrowsingCreatesTheVqcRootsAndListsTheSelectedFolder()
        {
            RunForm((form, folders, files) =>
            {
                // Showing the form is enough to create both roots.
                Assert.True(Directory.Exists(Config) && Directory.Exists(Archive));
                Assert.Equal(new[] { "Config", "Archive" }, folders.Nodes.Cast<FOVTreeNode>().Select(n => n.DisplayName).ToArray());
                Assert.Empty(Listed(files));

                File.WriteAllText(Path.Combine(Archive, "old.xml"), "x");
                Directory.CreateDirectory(Path.Combine(Archive, "2026"));
                // Selecting the node alone refills the file view: the subfolder is listed before
                // the file, and the form title becomes the folder name.
                folders.SelectedNode = (FOVTreeNode)folders.Nodes[1];
                Assert.Equal(new[] { "2026", "old.xml" }, Listed(files));
                Assert.Equal("Archive", form.Text);
            });
        }

        [Fact]
        public void CopyAndCutPasteFilesBetweenFolders()
        {
            // The files exist before the form starts, so they are already listed under Config, the
            // folder shown first.
            Directory.CreateDirectory(Config);
            File.WriteAllText(Path.Combine(Config, "a.xml"), "a");
            File.WriteAllText(Path.Combine(Config, "b.xml"), "b");
            RunForm((form, folders, files) =>
            {
                Select(files, "a.xml");
                Menu(form, "Edit", "Copy").PerformClick();
                folders.SelectedNode = (FOVTreeNode)folders.Nodes[1];
                files.Focus();
                Menu(form, "Edit", "Paste").PerformClick();
                Assert.Equal(new[] { "a.xml" }, Listed(files));

                folders.SelectedNode = (FOVTreeNode)folders.Nodes[0];
                Select(files, "b.xml");
                Menu(form, "Edit", "Cut").PerformClick();
                folders.SelectedNode = (FOVTreeNode)folders.Nodes[1];
                files.Focus();
                Menu(form, "Edit", "Paste").PerformClick();
                Assert.Equal(new[] { "a.xml", "b.xml" }, Listed(files));
            });
            // Checked after the form has closed: the copy left its source, the cut removed its
            // source, and the moved file kept its content.
            Assert.True(File.Exists(Path.Combine(Config, "a.xml")));
            Assert.False(File.Exists(Path.Combine(Config, "b.xml")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(Archive, "b.xml")));
        }

        [Fact]
        public void DeleteAsksFirstAndDeletesOnlyOnYes()
        {
            Directory.CreateDirectory(Config);
            File.WriteAllText(Path.Combine(Config, "a.xml"), "a");
            // OnKeyDown is protected, so it is called through reflection to hand the Delete key
            // straight to the file view.
            MethodInfo keyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic);
            RunForm((form, folders, files) =>
            {
                Select(files, "a.xml");
                // The answer is set up before the key press because the confirm box is modal and
                // the press does not return until the box closes.
                WhenDialogOpens("Confirm File Delete", box => Click(box, "No"));
                keyDown.Invoke(files, new object[] { new KeyEventArgs(Keys.Delete) });
                Assert.True(File.Exists(Path.Combine(Config, "a.xml")));

                WhenDialogOpens("Confirm File Delete", box => Click(box, "Yes"));
                keyDown.Invoke(files, new object[] { new KeyEventArgs(Keys.Delete) });
                Assert.False(File.Exists(Path.Combine(Config, "a.xml")));
                Assert.Empty(Listed(files));
            });
        }

        [Fact]
        public void WrongAccessCodeKeepsTheAdvancedViewLocked()
        {
            RunForm((form, folders, files) =>
            {
                string refused = null;
                WhenDialogOpens("Advanced View", dialog =>
                {
                    // Visible after OK tells a refused code apart from one that closed the dialog,
                    // and the last label found holds the refusal text.
                    AllControls(dialog).OfType<TextBox>().Single().Text = "1234";
                    Click(dialog, "OK");
                    refused = dialog.Visible ? AllControls(dialog).OfType<Label>().Last().Text : "closed";
                    // Cancel closes the dialog so that the menu click below can return.
                    Click(dialog, "Cancel");
                });
                // The click blocks while the dialog is open; the timer's answer runs inside that
                // time, so refused is set when it returns.
                Menu(form, "File", "Advanced View").PerformClick();

                Assert.Equal("Access code not accepted", refused);
                Assert.False(form.AdvancedMode);
                // A refused code adds no folder node, so the two roots stay alone.
                Assert.Equal(2, folders.Nodes.Count);
            });
            Assert.False(Directory.Exists(@"D:\Lorlerix\VQC\Demo"));
        }
    }
}
