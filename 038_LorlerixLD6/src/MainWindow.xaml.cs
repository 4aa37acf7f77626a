using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Interop;

using IXMETRA;
using IXMETRA.AppDefn;

using Lorlerix.API;
using Lorlerix.Device.HostViews;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.PE;
using Lorlerix.Device.Generic.UI;
using Lorlerix.API.Logging;


namespace Lorlerix.LD6
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
	public partial class MainWindow : StaticLD6LCDWindow
	{
        /// <summary>
        /// Raised when the main page has loaded into the window.
        /// </summary>
        public event EventHandler HostActivated;
        /// <summary>
        /// Forwarded from the page once its UI has finished loading.
        /// </summary>
        public event EventHandler UILoaded;
       
        private MainPage page;
        private DataLoggerProxy dataLoggerProxy;
        private KeyboardHook _hook;

        public MainWindow()
		{
            // for some reason Visual Studio will put the theme settings below the InitalizeComponent in DesignMode (FormEdit),
            // but will put it above in RunTime. If we put it up here, it expects it BELOW the InitializeComponent();
            // however the window then doesnt pick up any styles from the page, because of this shift. As such, the page
            // will refresh the styles laoded by the theme.
            InitializeComponent();
            // Advances ThemeController by one theme, so the first window gets theme 0.
            ThemeController.Instance.loadTheme();

            //here we will disable the user's ability to close the program using whatever method they may use.
            this.Closing += new System.ComponentModel.CancelEventHandler(MainWindow_Closing);

            // The proxy is started before the page is built because the page is given it.
            dataLoggerProxy = new DataLoggerProxy(Settings.App.DataLogControlPort);
            dataLoggerProxy.startProxy();

            page = new MainPage(dataLoggerProxy);
            page.Loaded += new RoutedEventHandler(page_Loaded);
        }
        /// <summary>
        /// Always cancels, so the window cannot be closed by the user or by code through Close.
        /// </summary>
        void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            //This will cancle the closing
            e.Cancel = true;
        }
        
		public MainPage MainPage
        {
            get { return page; }
		}

		public HostObject HostObject
        {
            get { return page.HostObject; }
		}

		public void LoadUI()
		{
            page.LoadUI();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
            page.UILoaded += new EventHandler(page_UILoaded);
            // The page is attached only once the window has loaded, so the page's Loaded event and
            // HostActivated follow from this step.
            frame.Child = page;
            Keyboard.Focus(this);

            // A keyboard hook catches Alt-Tab and Alt-Space, which window key events never
            // receive.
            _hook = new KeyboardHook();

            _hook.KeyDown += new System.Windows.Forms.KeyEventHandler(Hook_KeyDown);
            _hook.Hook();
		}

        void Hook_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Disable Alt-Tab. Gesteps will send us to the desktop if we accidentall press Alt Tab,
            // and no coming back.
            if (e.KeyCode == System.Windows.Forms.Keys.Tab && e.Alt == true)
                e.Handled = true;

            // Alt-Space is blocked too, which stops the system window menu from opening.
            if (e.KeyCode == System.Windows.Forms.Keys.Space && e.Alt == true)
                e.Handled = true;
        }

        private void StaticLD6LCDWindow_ContentRendered(object sender, EventArgs e)
        {
            base.Focus();
        }

		private void Window_Unloaded(object sender, RoutedEventArgs e)
		{
            page.UILoaded -= new EventHandler(page_UILoaded);

            // The hook is only released if it is still active.
            if (_hook.HookActive) 
            _hook.Unhook();
        }

		private void page_UILoaded(object sender, EventArgs e)
		{
            if (UILoaded != null)
            {
                UILoaded(sender, e);
            }
		}

		private void page_Loaded(object sender, RoutedEventArgs e)
		{
            if (HostActivated != null)
		    {
		        HostActivated(sender, e);
		    }
		}
		
        /// <summary>
        /// Each call moves to the next theme, so it cycles rather than reloading the current one.
        /// </summary>
        public override void loadTheme()
        {
            //call the ThemeController
            ThemeController.Instance.loadTheme();
        }

        /// <summary>
        /// Any button click inside the grid advances the theme.
        /// </summary>
        private void Grid_Click(object sender, RoutedEventArgs e)
        {
            ThemeController.Instance.loadTheme();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            try
            {
                if (page.keyboardNav.Keys.Count > 0)
                {
                    // Every key mapped to the pressed key opens its host view's window.
                    foreach (Key key in page.keyboardNav.Keys)
                    {
                        if (e.Key == key)
                        {
                            DeviceHostView value;
                            page.keyboardNav.TryGetValue(key, out value);
                            if (value != null)
                                value.OpenWindow();
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Errors from opening a window are logged to the event log and not passed on to
                // the input pipeline.
                EventReport eventReport = new EventReport("Caught Exception", EventType.Error, "System", exp.Message);
                EventLogger.TheEventLog.Add(eventReport);
            }
        }
	}
}
