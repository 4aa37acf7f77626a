/*
 * Runs a three-page wizard in which every page fills in one shared NMEASetup object. Each page is
 * created once, with an id made from baseIndex plus ".1", ".2" or ".3". Next checks the current
 * page, has it copy its choices into the setup, prepares the following page and moves to it. On
 * the last page, Next writes the collected algorithm number, service and sentences, asks for a
 * reload and raises RequestClose. Cancel on the first page drops the setup and closes; on any
 * other page it goes back to page one.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Lorlerix.API.Logging;
using Lorlerix.Device.LD6;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.Device.Algorithms
{
    /// <summary>
    /// The NMEA output wizard: choose the output, the service it carries, then its sentences; the
    /// last step writes them to the engine's ini file and lets the engine reload it.
    /// </summary>
    public class NMEAWizardViewModel : INotifyPropertyChanged
    {
        RelayCommand _cancelCommand;
        RelayCommand _moveNextCommand;
        RelayCommand _movePreviousCommand;
        /// <summary>
        /// The same instance is handed to every page in Pages, so each page reads and writes the
        /// selections of the others.
        /// </summary>
        NMEASetup nmeaSetup;
        NMEAWizardPageViewModelBase _currentPage;
        ReadOnlyCollection<NMEAWizardPageViewModelBase> _pages;
        string baseIndex;

        public NMEAWizardViewModel(string baseIndex)
        {
            nmeaSetup = new NMEASetup();
            nmeaSetup.OldSetup = new NMEASetup();
            this.baseIndex = baseIndex;
            // Pages must first be read only after nmeaSetup and baseIndex are assigned, because
            // the getter passes both to the page constructors when it builds them.
            CurrentPage = Pages[0];
            CurrentPage.SetSelectedItem();
        }

        public event EventHandler RequestClose;

        public event PropertyChangedEventHandler PropertyChanged;

        public NMEASetup NMEASetup
        {
            get { return nmeaSetup; }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                    _cancelCommand = new RelayCommand(() => CancelOrder());
                return _cancelCommand;
            }
        }

        public ICommand MovePreviousCommand
        {
            get
            {
                if (_movePreviousCommand == null)
                    _movePreviousCommand = new RelayCommand(() => MoveToPreviousPage(), () => CurrentPageIndex > 0);
                return _movePreviousCommand;
            }
        }

        public ICommand MoveNextCommand
        {
            get
            {
                if (_moveNextCommand == null)
                    _moveNextCommand = new RelayCommand(() => MoveToNextPage(), () => CurrentPage.SettingsAreValid());
                return _moveNextCommand;
            }
        }

        public NMEAWizardPageViewModelBase CurrentPage
        {
            get { return _currentPage; }
            private set
            {
                // Reassigning the same page is ignored, so IsCurrentPage flags and change
                // notifications are not repeated.
                if (value == _currentPage)
                    return;
                if (_currentPage != null)
                    _currentPage.IsCurrentPage = false;
                _currentPage = value;
                if (_currentPage != null)
                    _currentPage.IsCurrentPage = true;
                // IsOnLastPage and IsOnFirstPage are computed from CurrentPage, so they are
                // announced together with it.
                OnPropertyChanged("CurrentPage");
                OnPropertyChanged("IsOnLastPage");
                OnPropertyChanged("IsOnFirstPage");
            }
        }

        public bool IsOnFirstPage
        {
            get { return CurrentPageIndex == 0; }
        }

        public bool IsOnLastPage
        {
            get { return CurrentPageIndex == Pages.Count - 1; }
        }

        public ReadOnlyCollection<NMEAWizardPageViewModelBase> Pages
        {
            get
            {
                if (_pages == null)
                {
                    _pages = new ReadOnlyCollection<NMEAWizardPageViewModelBase>(new NMEAWizardPageViewModelBase[]
                    {
                        new AlgorithmsPageViewModel(nmeaSetup, baseIndex + ".1"),
                        new ServicesPageViewModel(nmeaSetup, baseIndex + ".2"),
                        new NMEAMessagesPageViewModel(nmeaSetup, baseIndex + ".3")
                    });
                }
                return _pages;
            }
        }

        int CurrentPageIndex
        {
            // -1 when no page is set; then IsOnFirstPage and IsOnLastPage are both false.
            get { return CurrentPage == null ? -1 : Pages.IndexOf(CurrentPage); }
        }

        void CancelOrder()
        {
            if (IsOnFirstPage)
            {
                // After a cancel from the first page, the NMEASetup property returns null, which
                // is what a RequestClose listener sees.
                nmeaSetup = null;
                OnRequestClose();
            }
            else
            {
                // From page 2 or 3, cancelling returns to page 1 and re-runs its selection setup
                // instead of closing.
                CurrentPage = Pages[0];
                CurrentPage.SetSelectedItem();
            }
        }

        void MoveToPreviousPage()
        {
            if (CurrentPageIndex > 0)
                CurrentPage = Pages[CurrentPageIndex - 1];
        }

        void MoveToNextPage()
        {
            try
            {
                if (!CurrentPage.SettingsAreValid())
                    return;
                // The page stores its choices into nmeaSetup before leaving it, so the last page
                // sees values from all earlier steps.
                CurrentPage.GetNMEASettings();
                if (!IsOnLastPage)
                {
                    // The index is still the old one on both lines; e.g. from page 0, page 1 is
                    // prepared, then becomes current.
                    Pages[CurrentPageIndex + 1].SetSelectedItem();
                    CurrentPage = Pages[CurrentPageIndex + 1];
                }
                else
                {
                    // If writing or reloading throws, the catch logs it and RequestClose is not
                    // raised, so the wizard stays open.
                    AlgorithmsINI.SetAlgorithmsOutput(nmeaSetup.AlgorithmNumber, nmeaSetup.ServiceName, nmeaSetup.NMEAStrings);
                    Algorithms.Instance.ReloadIniFile();
                    OnRequestClose();
                }
            }
            catch (Exception ex)
            {
                AddInUI.LogEvent("Caught exception", ex.ToString(), EventType.Error);
            }
        }

        void OnRequestClose()
        {
            EventHandler handler = RequestClose;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
