/*
 * Configures the WPF application at startup from app settings, builds the IO system, file system
 * and worker, and drives them from one UI timer cycle. Settings are read before anything else so
 * the static IXMETRA switches and the clamped frame rate are in place before timers and sockets
 * exist. Each cycle runs input, then IO, then the worker, and logs cycles that run long. Worker
 * status changes raise TimeChanged only when the reported time moves. Unhandled exceptions and
 * class-wide TextBox/ComboBox handlers add error logging, select-all on focus and the bound
 * config's Focus command.
 */
using System;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Dravonix.Model;
using Dravonix.Work;

namespace Dravonix
{
	public partial class App : Application
	{
		/// <summary>
		/// Assigned once in OnStartup, so the static IOSystem and Worker properties return null
		/// until startup has run.
		/// </summary>
		private static StandardIOSystem ioSystem;
		private static StandardFileSystem fileSystem;
		private static Worker worker;
		/// <summary>
		/// Starts at MinValue so the first status whose time differs from it raises TimeChanged.
		/// </summary>
		private static DateTime previousTime = DateTime.MinValue;

		/// <summary>
		/// Replaced in OnStartup when the worker config reports IsLD6, so anything logged before
		/// that point goes to this path.
		/// </summary>
		private string errorFilePath = "C:\\DravonixErrorLog\\Error.txt";
		private string socketReportFilePath = "C:\\DravonixErrorLog\\Sockets.txt";

		public static event EventHandler TimeChanged;

		public static IIOSystem IOSystem
		{
			get { return ioSystem; }
		}

		public static IWorker Worker
		{
			get { return worker; }
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			bool reportSocketConnections;
			// TryParse leaves false when the setting is missing or not a boolean, so each of these
			// flags defaults to off.
			bool.TryParse(ConfigurationManager.AppSettings.Get("ReportSocketConnections"), out reportSocketConnections);
			if (reportSocketConnections)
			{
				IXMETRA.IO.CheckedClientSocketDevice.DebugPath = socketReportFilePath;
			}

			bool useExtendedSocketTimeout;
			bool.TryParse(ConfigurationManager.AppSettings.Get("UseExtendedSocketTimeout"), out useExtendedSocketTimeout);
			IXMETRA.IO.CheckedClientSocketDevice.UseExtendedKeepAlive = useExtendedSocketTimeout;

			bool useUncheckedSockets;
			bool.TryParse(ConfigurationManager.AppSettings.Get("UseUncheckedSockets"), out useUncheckedSockets);
			IXMETRA.IO.StandardDevice.UseUncheckedSockets = useUncheckedSockets;

			bool timerStatsOutput;
			bool.TryParse(ConfigurationManager.AppSettings.Get("TimerStatsOutput"), out timerStatsOutput);

			int desiredFrameRate;
			// A missing or invalid value parses to 0 and is clamped up to 1, and 250 becomes 100.
			int.TryParse(ConfigurationManager.AppSettings.Get("DesiredFrameRate"), out desiredFrameRate);
			if (desiredFrameRate < 1)
			{
				desiredFrameRate = 1;
			}
			else if (desiredFrameRate > 100)
			{
				desiredFrameRate = 100;
			}
			// Changes only the default, so a Timeline that sets its own DesiredFrameRate keeps it.
			Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(Timeline), new FrameworkPropertyMetadata { DefaultValue = desiredFrameRate });

			IXMETRA.Timer.OutputTimerStats = timerStatsOutput;

			// Registered before the worker is built so exceptions during its construction are
			// logged, though still to the first error path.
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
			DispatcherUnhandledException += App_DispatcherUnhandledException;

			IXMETRA.Timer.InitWPFUITimer(100d);
			IXMETRA.Timer.StartUI();

			ioSystem = new StandardIOSystem();
			fileSystem = new StandardFileSystem();
			worker = new Worker(ioSystem, fileSystem);
			if (worker.LorlerixConfig.IsLD6)
			{
				errorFilePath = "D:\\DravonixErrorLog\\Error.txt";
			}

			EventManager.RegisterClassHandler(typeof(TextBox), UIElement.PreviewMouseLeftButtonDownEvent, new RoutedEventHandler(TextBox_PreviewMouseLeftButtonDownEvent));
			EventManager.RegisterClassHandler(typeof(ComboBox), UIElement.GotKeyboardFocusEvent, new RoutedEventHandler(ComboBox_GotKeyboardFocus));
			EventManager.RegisterClassHandler(typeof(TextBox), UIElement.GotKeyboardFocusEvent, new RoutedEventHandler(TextBox_GotKeyboardFocus));

			// Registered only after ioSystem and worker exist, because Cycle dereferences both.
			IXMETRA.Timer.UI.AddCycle(Cycle);
			worker.StatusChanged += worker_StatusChanged;

			base.OnStartup(e);
		}

		/// <summary>
		/// The order matters: input is read before IO and worker run. With start 1000.0 and end
		/// 1150.4, 150.4 exceeds 100 and a line ending "Cycle took 150.4ms" is appended.
		/// </summary>
		private void Cycle(object sender, EventArgs args)
		{
			double startMS = IXMETRA.Timer.AgeMS;
			InputSystem.Cycle(sender, args);
			ioSystem.OnCycle(sender, args);
			worker.OnCycle(sender, args);
			double endMS = IXMETRA.Timer.AgeMS;
			if (endMS - startMS > 100d)
			{
				IXMETRA.QuickFile.AppendLine(errorFilePath, string.Format("{0} !!!!!!!!!!!! Cycle took {1:F1}ms", DateTime.UtcNow.ToString(), endMS - startMS), true);
			}
		}

		/// <summary>
		/// Runs on each worker status change but fires TimeChanged only when ZDATime differs from
		/// the last stored value.
		/// </summary>
		private static void worker_StatusChanged(object sender, EventArgs e)
		{
			bool timeChanged = false;
			DateTime time = worker.Status.ZDATime;
			if (time != previousTime)
			{
				timeChanged = true;
				previousTime = time;
			}
			if (timeChanged)
			{
				IXMETRA.Utility.FireHandler(TimeChanged, null);
			}
		}

		/// <summary>
		/// Objects that are not Exceptions can be thrown from other languages, so only their type
		/// and the terminating flag reach LogException.
		/// </summary>
		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Exception exc = e.ExceptionObject as Exception;
			if (exc != null)
			{
				LogException(exc);
				return;
			}
			LogException(e.ExceptionObject.GetType(), e.IsTerminating);
		}

		/// <summary>
		/// Each entry is a timestamp line, a detail line and an empty line; only the final append
		/// passes true.
		/// </summary>
		private void LogException(Type typeOfExc, bool isTerminating)
		{
			string path = errorFilePath;
			IXMETRA.QuickFile.AppendLine(path, DateTime.UtcNow.ToString(), false);
			if (typeOfExc == null)
			{
				IXMETRA.QuickFile.AppendLine(path, "Exception is not a System.Net.Exception. No exception info.", false);
				IXMETRA.QuickFile.AppendLine(path, "", true);
				return;
			}
			IXMETRA.QuickFile.AppendLine(path, string.Format("{0}", typeOfExc.AssemblyQualifiedName), false);
			IXMETRA.QuickFile.AppendLine(path, "", true);
		}

		private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			LogException(e.Exception);
		}

		private void LogException(Exception exc)
		{
			string path = errorFilePath;
			IXMETRA.QuickFile.AppendLine(path, DateTime.UtcNow.ToString(), false);
			if (exc == null)
			{
				IXMETRA.QuickFile.AppendLine(path, "no exception info", false);
				IXMETRA.QuickFile.AppendLine(path, "", true);
				return;
			}
			Type type = exc.GetType();
			string typeName = type == null ? "Unknown Exception Type" : type.Name;
			IXMETRA.QuickFile.AppendLine(path, string.Format("{0}, Src:{1}, Message:{2},\r\nStack:\r\n{3}", typeName, exc.Source, exc.Message, exc.StackTrace), false);
			IXMETRA.QuickFile.AppendLine(path, "", true);
		}

		/// <summary>
		/// The UI timer is stopped after base.OnExit, so Cycle can still run until then.
		/// </summary>
		protected override void OnExit(ExitEventArgs e)
		{
			base.OnExit(e);
			IXMETRA.Timer.StopUI();
		}

		/// <summary>
		/// The first click on an unfocused TextBox is swallowed and replaced by Focus, so the click
		/// cannot place the caret and undo the SelectAll done in TextBox_GotKeyboardFocus.
		/// </summary>
		private void TextBox_PreviewMouseLeftButtonDownEvent(object sender, RoutedEventArgs e)
		{
			TextBox textBox = sender as TextBox;
			if (textBox != null && !textBox.IsKeyboardFocusWithin)
			{
				e.Handled = true;
				textBox.Focus();
			}
		}

		private void TextBox_GotKeyboardFocus(object sender, RoutedEventArgs e)
		{
			TextBox textBox = sender as TextBox;
			if (textBox != null)
			{
				textBox.SelectAll();
				// Falls back to the direct parent's DataContext for TextBoxes whose own
				// DataContext is not a TargetConfigBase.
				TargetConfigBase config = textBox.DataContext as TargetConfigBase;
				if (config == null)
				{
					FrameworkElement parent = textBox.Parent as FrameworkElement;
					if (parent != null)
					{
						config = parent.DataContext as TargetConfigBase;
					}
				}
				if (config != null && config.Focus.CanExecute(null))
				{
					config.Focus.Execute(null);
				}
			}
		}

		private void ComboBox_GotKeyboardFocus(object sender, RoutedEventArgs e)
		{
			ComboBox comboBox = sender as ComboBox;
			if (comboBox != null)
			{
				// Unlike the TextBox handler, only the ComboBox's own DataContext is checked.
				TargetConfigBase config = comboBox.DataContext as TargetConfigBase;
				if (config != null && config.Focus.CanExecute(null))
				{
					config.Focus.Execute(null);
				}
			}
		}
	}
}
