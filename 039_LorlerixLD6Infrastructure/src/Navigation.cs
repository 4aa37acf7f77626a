/*
 * Tracks the user's path through screens as a breadcrumb of at most three NavPage entries, each
 * holding a name, an optional RoutedCommand and an index. Adding to a full breadcrumb first moves
 * the oldest entry onto an archive stack. Removing an entry later pulls the most recent archived
 * entry back to the front, so the three-entry window slides over a longer history. Every change
 * raises PropertyChanged for the three level strings so bound views refresh. NavPage is a plain
 * mutable holder for one entry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Media.Animation;
using System.Windows.Input;
using Lorlerix.API.Logging;

namespace Lorlerix.LD6.Infrastructure
{
    public class Navigation : INotifyPropertyChanged
    {
        #region values
        /// <summary>
        /// Stored and returned only by HomePage; no other member reads it.
        /// </summary>
        private string homePage;
        /// <summary>
        /// Size of the visible breadcrumb; ListMaintenance archives the oldest entry when Count
        /// equals this value before an add.
        /// </summary>
        private int breadcrumbMax = 3;
        private List<NavPage> breadcrumb;
        /// <summary>
        /// Pages pushed off the front of breadcrumb, newest on top, so they come back in the
        /// reverse order of leaving.
        /// </summary>
        private Stack<NavPage> archived;
             
        public const int L1SystemPagesIndex =  0;
        public const int L1AlgorithmsPagesIndex = 7;
        public const int L2StatusPagesIndex =  1;
        public const int L2ConfigPagesIndex =  2;
        public const int L2HintsPagesIndex =  3;
        public const int L2AccessCodePageIndex =  4;
        public const int L2AlertsPageIndex =  5;
        public const int L2RoutingWizardPageIndex = 10;
        public const int L2AdminModePageIndex = 11;
        public const int L2StationsViewerPageIndex = 12;
        public const int L2ActionsPageIndex = 13;
        public const int L2USBPageIndex = 14;
        public const int L2NMEAPageIndex = 15;
        public const int L2NetworkPageIndex = 16;
        public const int L2ApplicationsPageIndex = 17;
        public const int L2LoggingPageIndex = 18;
        public const int L2CalibrationPageIndex = 19;
        #endregion

              
        #region properties
        #region breadcrumb
        /// <summary>
        /// Formats the first entry as index, colon and name, e.g. index 2 with name X gives "2: X";
        /// null when the breadcrumb is empty.
        /// </summary>
        public string NavLevel1
        {
            get
            {
                if (breadcrumb != null && breadcrumb.Count > 0)
                {
                    NavPage level1 = breadcrumb[0];
                    return String.Format("{0}: {1}", level1.Index, level1.Name);
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Same pattern as NavLevel1 for the second and third entries; each is null while the
        /// breadcrumb is too short to have that level.
        /// </summary>
        public string NavLevel2
        {
            get
            {
                if (breadcrumb != null && breadcrumb.Count > 1)
                {
                    NavPage level2 = breadcrumb[1];
                    return String.Format("{0}: {1}", level2.Index, level2.Name);
                }
                else
                {
                    return null;
                }
            }
        }
        public string NavLevel3
        {
            get
            {
                if (breadcrumb != null && breadcrumb.Count > 2)
                {
                    NavPage level3 = breadcrumb[2];
                    return String.Format("{0}: {1}", level3.Index, level3.Name);
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Name of the last entry, which is the page now shown.
        /// </summary>
        public string CurrentPage
        {
            get
            {
                if (breadcrumb != null && breadcrumb.Count > 0)
                    return breadcrumb[(breadcrumb.Count - 1)].Name.ToString();
                else
                    return null;
            }
        }
        /// <summary>
        /// Entry just before the current one, or null with fewer than two entries; GetPrevious
        /// returns the same entry but throws instead of returning null.
        /// </summary>
        public NavPage PreviousPage
        {
            get
            {
                if (breadcrumb != null && breadcrumb.Count > 1)
                    return breadcrumb[breadcrumb.Count - 2];
                else
                    return null;
            }
        }
        public string HomePage
        {
            get { return homePage; }
            set { homePage = value; }
        }
        public int Count
        {
            // Unlike the level properties, this and CurrentIndex do not check breadcrumb for null;
            // the constructor always creates it.
            get { return breadcrumb.Count(); }
        }
        /// <summary>
        /// Joins the indexes of up to three entries with dots, e.g. entries with indexes 7, 10 and
        /// 3 give "7.10.3"; empty string when there are no entries.
        /// </summary>
        public string CurrentIndex
        {
            get
            {
                string indexString = "";
                if (breadcrumb.Count > 0)
                {
                    int level1Index = breadcrumb[0].Index;
                    indexString = level1Index.ToString();
                }
                if (breadcrumb.Count > 1)
                {
                    indexString = indexString + "." + breadcrumb[1].Index.ToString();
                }
                if (breadcrumb.Count > 2)
                {
                    indexString = indexString + "." + breadcrumb[2].Index.ToString();
                }
                return indexString;
            }
        }
        #endregion
        #endregion

        public Navigation()
            : base()
        {
            breadcrumb = new List<NavPage>(breadcrumbMax);
            archived = new Stack<NavPage>();
        }

        #region operations
        /// <summary>
        /// ListMaintenance must run before the add so a full list drops its oldest entry first;
        /// with A, B, C shown, adding D archives A and leaves B, C, D.
        /// </summary>
        public void AddToBreadCrumb(NavPage navPage)
        {
            ListMaintenance(NavAction.Add);
            breadcrumb.Add(navPage);
            RaiseChangeEvents();
        }
        public void AddToBreadCrumb(String _name, RoutedCommand _command, int index)
        {
            ListMaintenance(NavAction.Add);
            breadcrumb.Add(new NavPage(_name, _command, index));
            RaiseChangeEvents();
        }
        /// <summary>
        /// Swaps the current entry without touching the archive, so the length stays the same;
        /// needs at least one entry, since RemoveAt(-1) throws on an empty list.
        /// </summary>
        public void ReplaceLast(String _name, RoutedCommand _command, int newIndex)
        {
            // must remove old entry from list first:
            breadcrumb.RemoveAt(breadcrumb.Count - 1);
            breadcrumb.Add(new NavPage(_name, _command, newIndex));
            RaiseChangeEvents();
        }

        /// <summary>
        /// Only the three level strings are announced; CurrentPage, CurrentIndex, Count and
        /// PreviousPage get no notification.
        /// </summary>
        public void RaiseChangeEvents()
        {
            RaisePropertyChanged("NavLevel1");
            RaisePropertyChanged("NavLevel2");
            RaisePropertyChanged("NavLevel3");
        }

        /// <summary>
        /// Removes by reference, since NavPage does not override Equals. With one entry left
        /// nothing happens, so the last page always stays. After a removal the archive refills the
        /// front, e.g. B, C, D losing D becomes A, B, C again.
        /// </summary>
        public void RemoveFromBreadCrumb(NavPage navPage)
        {
            if (breadcrumb.Count > 1) // never remove the homepage
            {
                breadcrumb.Remove(navPage);
                ListMaintenance(NavAction.Remove);
                RaiseChangeEvents();
            }
        }
        public void RemoveFromBreadCrumb(int _index)
        {
            breadcrumb.RemoveAt(_index);
            ListMaintenance(NavAction.Remove);
            RaiseChangeEvents();
        }
        /// <summary>
        /// ListMaintenance restores at most one archived page per call, so removing several entries
        /// here brings back only one.
        /// </summary>
        public void RemoveFromBreadCrumb(int _index, int _count)
        {
            breadcrumb.RemoveRange(_index, _count);
            ListMaintenance(NavAction.Remove);
            RaiseChangeEvents();
        }
        /// <summary>
        /// Starting from the current page, drops entries that have no Command, then also drops the
        /// first entry that has one. Because the NavPage removal overload ignores requests when one
        /// entry is left, the loop stops there and the final removal does nothing. GetCurrent
        /// throws if the breadcrumb is empty.
        /// </summary>
        public void PopCurrentCommand()
        {
            //
            // Because application dialogs on the screen don't have a 'back' button,
            // it is essential that we backtrack the path until we hit the first command that brought us here.
            //
            NavPage currentPage = GetCurrent();
            while (currentPage.Command == null && breadcrumb.Count > 1)
            {
                RemoveFromBreadCrumb(currentPage);
                currentPage = GetCurrent();
            }
            RemoveFromBreadCrumb(currentPage);
        }

        /// <summary>
        /// Also empties the archive so nothing can be restored into the new path.
        /// </summary>
        public void ClearBreadCrumb()
        {
            this.breadcrumb.Clear();
            this.archived.Clear();
            RaiseChangeEvents();
        }
        public NavPage GetPrevious()
        {
            return breadcrumb[breadcrumb.Count - 2];
        }
        public NavPage GetCurrent()
        {
            return breadcrumb[breadcrumb.Count - 1];
        }
        /// <summary>
        /// Compares names case-insensitively via ToLower; a null argument or a null entry name
        /// throws.
        /// </summary>
        public bool Contains(String name)
        {
            foreach (NavPage page in breadcrumb)
            {
                if (page.Name.ToLower() == name.ToLower())
                    return true;
            }
            return false;
        }
        #endregion
        #region list maintenance
        /// <summary>
        /// Called before an add and after a remove. An add at full length archives the front entry.
        /// A remove that leaves one or two entries, with history available, pulls the newest
        /// archived page back to index 0. Any exception is logged to the event log rather than
        /// thrown.
        /// </summary>
        public void ListMaintenance(NavAction action)
        {
            try
            {
                if (breadcrumb.Count == breadcrumbMax && action == NavAction.Add)
                {
                    archived.Push(breadcrumb[0]);
                    breadcrumb.RemoveAt(0);
                }
                else
                {
                    if (breadcrumb.Count > 0 && breadcrumb.Count < breadcrumbMax && archived.Count > 0 && action == NavAction.Remove)
                    {
                        breadcrumb.Insert(0, archived.Pop());
                    }
                }
            }
            catch(Exception ex)
            {
                EventReport e = new EventReport(
                        "Caught Exception",
                        EventType.Report,
                        "System",
                        ex.Message);
                EventLogger.TheEventLog.Add(e);
            }
        }
        #endregion
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Checks the handler for null before invoking, so raising an event with no subscribers
        /// does nothing.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion INotifyPropertyChanged Members
    }

    /// <summary>
    /// One breadcrumb entry; a null Command marks a page that PopCurrentCommand backtracks past.
    /// </summary>
    public class NavPage
    {
        string name;
        RoutedCommand command;
        int index;

        /// <summary>
        /// Default entry: empty name, no command, index 0.
        /// </summary>
        public NavPage() : this("", null, 0) { }
        public NavPage(string _name, RoutedCommand _command, int index)
        {
            Name = _name;
            Command = _command;
            Index = index;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public RoutedCommand Command
        {
            get { return command; }
            set { command = value; }
        }

        public int Index
        {
            get { return index; }
            set { index = value; }
        }
    }
}
