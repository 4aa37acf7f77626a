/*
 * A static wrapper around one splash form, kept in sf, that can be shown on the calling thread or
 * on a background thread. It also has a helper class that loads alert hint patterns into one
 * shared matcher. While no form exists, every splash status, progress, show and hide call does
 * nothing. SplashScreenOpen is raised when the form loads. SplashScreenComplete is raised just
 * before the form is closed and the field is cleared.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.IO;
using System.Windows;
using Lorlerix.Utils;

namespace Lorlerix.LD6
{
    public static class SplashScreen
    {
        /// <summary>
        /// Holds the only splash form. When it is null, no splash is showing and the update methods
        /// do nothing.
        /// </summary>
        private static SplashScreenForm sf = null;

        #region Show, Hide, Close
        /// <summary>
        /// A second call while a form exists does nothing, so only one splash form is ever created
        /// through this path.
        /// </summary>
        public static void ShowSplashScreen()
        {
            if (null == sf)
            {
                sf = new SplashScreenForm();
                sf.Load += new EventHandler(FormLoaded);
                sf.ShowSplashScreen();
            }
        }

        /// <summary>
        /// Background, so a splash thread that is still running does not keep the process alive
        /// when the main threads exit.
        /// </summary>
        public static void ShowSplashScreenAsync()
        {
            System.Threading.Thread SplshThread = new System.Threading.Thread(ShowSplashScreen);
            SplshThread.IsBackground = true;
            SplshThread.Start();
        }

        /// <summary>
        /// Passes the form's Load event on to SplashScreenOpen subscribers, with the form as
        /// sender.
        /// </summary>
        private static void FormLoaded(object sender, EventArgs e)
        {
            if (null != SplashScreenOpen)
            {
                SplashScreenOpen(sender, e);
            }
        }

        /// <summary>
        /// Subscribers get SplashScreenComplete while sf still refers to the form, before it is
        /// closed. Setting sf to null afterwards lets ShowSplashScreen create a new form later.
        /// </summary>
        public static void CloseSplashScreen()
        {
            if (null != sf)
            {
                if (null != SplashScreenComplete)
                {
                    SplashScreenComplete(sf, EventArgs.Empty);
                }

                sf.Activated -= new EventHandler(FormLoaded);
                sf.CloseSplashScreen();
                sf = null;
            }
        }

        public static event EventHandler SplashScreenOpen;
        public static event EventHandler SplashScreenComplete;
        #endregion

        #region Update Methods
        /// <summary>
        /// Passes the text to the form only when one exists. Otherwise the call does nothing.
        /// </summary>
        public static void UpdateStatusText(string text)
        {
            if (null != sf)
            {
                sf.UpdateStatusText(text);
            }
        }

        public static void UpdateStatusTextWithStatus(string text, Infrastructure.TypeOfMessage tom)
        {
            if (null != sf)
            {
                sf.UpdateStatusTextWithStatus(text, tom);
            }
        }
        
        /// <summary>
        /// The duration is passed through unchanged to the form's error display.
        /// </summary>
        public static void UpdateErrorText(string text, TimeSpan duration)
        {
            if (null != sf)
            {
                sf.UpdateErrorText(text, duration);
            }
        }

        public static void UpdateProgress()
        {
            if (null != sf)
            {
                sf.UpdateProgress();
            }
        }
        #endregion

        /// <summary>
        /// Shows the existing form again without creating one, so it does nothing before
        /// ShowSplashScreen has run.
        /// </summary>
        public static void Show()
        {
            if (null != sf)
            {
                sf.ShowWindow();
            }
        }

        public static void Hide()
        {
            if (null != sf)
            {
                sf.HideWindow();
            }
        }
    }
}

namespace Lorlerix.LD6.Alerts
{
    #region Helper class for hint lookup.

    /// <summary>
    /// One matcher is shared by all callers for the life of the process. Each load adds to this
    /// same instance through a loader.
    /// </summary>
    internal static class AlertHints
    {
        private static RegexMatcher hintsMatcher = new RegexMatcher();
        
        /// <summary>
        /// Returns whatever the shared matcher finds for the category string. This depends on which
        /// hint files or streams have been loaded before.
        /// </summary>
        public static List<string> FindHints(string hintCategory)
        {
            return hintsMatcher.FindMatches(hintCategory);
        }

        /// <summary>
        /// A missing file is skipped without any error, and the matcher keeps what it already had.
        /// The stream is closed by the using block after loading.
        /// </summary>
        public static void LoadHints(string fileName)
        {
            if (File.Exists(fileName))
            {
                using (Stream input = File.OpenRead(fileName))
                {
                    LoadHints(input);
                }
            }
        }
        
        /// <summary>
        /// The caller keeps ownership of the stream. This overload does not close it.
        /// </summary>
        public static void LoadHints(Stream inputStream)
        {
            RegexMatcherLoader loader = new RegexMatcherLoader(hintsMatcher);

            loader.Load(inputStream);
        }
    }
    #endregion
}
