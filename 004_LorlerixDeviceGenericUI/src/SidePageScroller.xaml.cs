/*
 * A panel that cycles through a ring of pages inside a frame, with back and next buttons that wrap
 * from last to first. Pages are added or removed by URI: a string path becomes a component URI
 * under `HostNamespace`, which must be set before any string overload is called. Each page carries
 * a title for the `NavBar` breadcrumb, a button label, and a breadcrumb index. `currentIndex`
 * marks the page being shown, and adding or removing a page updates it, the frame, the breadcrumb
 * and the button labels.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.Device.Generic.UI
{
    /// <summary>
    /// Interaction logic for SidePageScroller.xaml
    /// </summary>
    public partial class SidePageScroller : UserControl
    {
        public SidePageScroller()
        {
            InitializeComponent();
        }

        public Navigation NavBar { get; set; }

        public Thickness BackButtonMargin
        {
            get { return btn_Back.Margin; }
            set { btn_Back.Margin = value; }
        }

        public Thickness NextButtonMargin
        {
            get { return btn_Next.Margin; }
            set { btn_Next.Margin = value; }
        }

        

        class PageInfo
        {
            public PageInfo(Uri uri, string title, string label)
            {
                this.uri = uri;
                this.title = title;
                this.label = label;
                index = -1;
            }

            public Uri uri;
            public string title;
            public string label;
            /// <summary>
            /// This is set to the page's one-based position when the page is added, and can be
            /// changed by `SetPageIndex`. It is passed to the breadcrumb and is never used as a
            /// list position.
            /// </summary>
            public int index;
        }

        List<PageInfo> pages = new List<PageInfo>();
        int currentIndex = 0;

        string hostNamespace;
        public string HostNamespace
        {
            get { return hostNamespace; }
            set { hostNamespace = value; }
        }

        public void AddPage(string uri, string title)
        {
            // For the default label, each space in the title becomes a line break, so "Network
            // Setup" shows on two lines.
            AddPage(uri, title, title.Replace(" ", "\n"));
        }

        public void AddPage(string uri, string title, string label)
        {
            if (hostNamespace == null)
                throw new System.InvalidOperationException("hostNamespace not set");
            // This builds a component URI such as "/Host;component/Pages/A.xaml" for a namespace
            // "Host" and a path "Pages/A.xaml".
            string fullname = "/" + hostNamespace + ";component/" + uri;
            // The replacement acts on the literal backslash text "\r\n", turning it into the text
            // "\n", and not on real line-break characters.
            AddPage(new Uri(fullname, UriKind.RelativeOrAbsolute), title, label.Replace("\\r\\n", "\\n"));
        }

        public void RemovePage(string uri)
        {
            if (hostNamespace == null)
                throw new System.InvalidOperationException("hostNamespace not set");
            string fullname = "/" + hostNamespace + ";component/" + uri;
            RemovePage(new Uri(fullname, UriKind.RelativeOrAbsolute));
        }

        public void AddPage(Uri uri, string title)
        {
            AddPage(uri, title, title);
        }

        public void AddPage(Uri uri, string title, string label)
        {
            PageInfo page = new PageInfo(uri, title, label);
            pages.Add(page);
            page.index = pages.Count;
            // The first page adds a breadcrumb entry and is shown at once. Later pages only bring
            // back the buttons and refresh their labels.
            if (pages.Count == 1)
            {
                currentIndex = 0;
                if (NavBar != null)
                    NavBar.AddToBreadCrumb(title, null, pages[0].index);
                LoadPage(0);
            }
            else if (pages.Count > 1)
            {
                btn_Back.Visibility = Visibility.Visible;
                btn_Next.Visibility = Visibility.Visible;
                btn_Back.IsEnabled = true;
                btn_Next.IsEnabled = true;
                UpdateButtons(currentIndex);
            }
        }

        public void SetPageIndex(string uri, int newIndex)
        {
            if (hostNamespace == null)
                throw new System.InvalidOperationException("hostNamespace not set");
            string fullname = "/" + hostNamespace + ";component/" + uri;
            SetPageIndex(new Uri(fullname, UriKind.RelativeOrAbsolute), newIndex);
        }

        public void SetPageIndex(Uri uri, int newIndex)
        {
            foreach (var page in pages)
            {
                // `Uri` equality compares values, so a newly built URI with the same text finds
                // the page.
                if (page.uri == uri)
                {
                    page.index = newIndex;
                    break;
                }
            }
        }

        public void RemovePage(Uri uri)
        {
            PageInfo page = null;
            foreach (var p in pages)
            {
                if (p.uri == uri)
                {
                    page = p;
                    break;
                }
            }
            // For a URI that matches no page, this is -1 and the `Remove` call below removes
            // nothing.
            int removedAt = pages.IndexOf(page);
            pages.Remove(page);
            if (pages.Count == 0 && NavBar != null)
                NavBar.RemoveFromBreadCrumb(NavBar.GetCurrent());
            else if (pages.Count == 1)
            {
                currentIndex = 0;
                LoadPage(0);
            }
            else if (pages.Count > 1 && removedAt >= 0 && removedAt < currentIndex)
                currentIndex--;
            else if (pages.Count > 1 && removedAt == currentIndex)
            {
                // If the removed page was the last one and was being shown, the view wraps to the
                // first page. For example, with 4 pages showing position 3, removing it leaves 3
                // pages, so the view goes to 0.
                if (currentIndex >= pages.Count)
                    currentIndex = 0;
                LoadPage(currentIndex);
            }
            if (pages.Count < 2)
            {
                btn_Back.Visibility = Visibility.Collapsed;
                btn_Next.Visibility = Visibility.Collapsed;
                btn_Back.IsEnabled = false;
                btn_Next.IsEnabled = false;
            }
            if (pages.Count > 0)
                UpdateButtons(currentIndex);
        }

        private void LoadPage(int pageIndex)
        {
            frame.Source = pages[pageIndex].uri;
            string title = pages[pageIndex].title;
            // An empty or null title leaves the breadcrumb unchanged.
            if( ! ( title == null || title.Length == 0 ) && NavBar != null )
                NavBar.ReplaceLast(title, null, pages[pageIndex].index);
        }

        /// <summary>
        /// Each button is labelled with the page it will go to, wrapping at both ends. With 3 pages
        /// at position 0, next shows page 1's label and back shows page 2's. Empty labels fall back
        /// to "Next" or "Back".
        /// </summary>
        private void UpdateButtons(int pageIndex)
        {
            int index = pageIndex + 1;
            if (index >= pages.Count)
                index = 0;
            string nextLabelText = pages[index].label;
            if (nextLabelText == null || nextLabelText.Length == 0)
                nextLabelText = "Next";
            nextLabel.Content = Utils.MakeMultilineLabel<LD6LCDNavLabel>(nextLabelText);
            index = pageIndex - 1;
            if (index < 0)
                index = pages.Count - 1;
            string backLabelText = pages[index].label;
            if (backLabelText == null || backLabelText.Length == 0)
                backLabelText = "Back";
            backLabel.Content = Utils.MakeMultilineLabel<LD6LCDNavLabel>(backLabelText);
        }

        private void Previous_Click(object sender, RoutedEventArgs e)
        {
            if (pages.Count > 0)
            {
                // Adding `pages.Count` keeps the dividend non-negative. With 3 pages at position
                // 0, the result is (3+0-1)%3 = 2.
                currentIndex = (pages.Count + currentIndex - 1) % pages.Count;
                LoadPage(currentIndex);
                UpdateButtons(currentIndex);
            }
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            if (pages.Count > 0)
            {
                currentIndex = (currentIndex + 1) % pages.Count;
                LoadPage(currentIndex);
                UpdateButtons(currentIndex);
            }
        }
    }
}
