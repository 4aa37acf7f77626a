using System;
using System.Windows;
using System.Windows.Controls;
using Dravonix.Model;
using Dravonix.Work;

namespace Dravonix
{
	/// <summary>
	/// Main window: holds the light and the dark set of screens, shows one page at a time and
	/// joins the system model to the worker, the timer and the input system.
	/// </summary>
	public partial class MainWindow : Window
	{
		private enum Page
		{
			Constellation,
			Heading,
			Target,
			Config
		}

		private SystemModel systemModel;
		private IWorker worker;

		public MainWindow()
		{
			InitializeComponent();

			worker = App.Worker;
			systemModel = new SystemModel(worker, InputSystem.Instance);
			DataContext = systemModel;

			ApplyWindowMode(worker.LorlerixConfig.WindowMode);

			// Only one target map is shown, by the same rule SystemModel uses to update them.
			bool animated = worker.LorlerixConfig.UseTargetMapAnimations;
			targetMapDay.Visibility = animated ? Visibility.Collapsed : Visibility.Visible;
			targetMapNight.Visibility = animated ? Visibility.Collapsed : Visibility.Visible;
			targetMapAnimatedDay.Visibility = animated ? Visibility.Visible : Visibility.Collapsed;
			targetMapAnimatedNight.Visibility = animated ? Visibility.Visible : Visibility.Collapsed;

			StartUpdates(worker.LorlerixConfig);
			App.TimeChanged += App_TimeChanged;
			InputSystem.InputStateChanged += InputSystem_InputStateChanged;

			systemModel.Message.Identifier = worker.Identifier;
			worker.IdentifierChanged += worker_IdentifierChanged;

			systemModel.TargetInfoPanel.EditTarget += TargetInfoPanel_EditTarget;
			systemModel.Configuration.ShutDownClick += Configuration_ShutDownClick;
			((Button)configDay.FindName("dayButton")).Click += DayButton_Click;
			((Button)configNight.FindName("dayButton")).Click += DayButton_Click;

			ApplyDayNight();
			ShowPage(Page.Constellation);
		}

		private void ApplyWindowMode(WindowMode mode)
		{
			switch (mode)
			{
				case WindowMode.NoBorder:
					WindowStyle = WindowStyle.None;
					ResizeMode = ResizeMode.NoResize;
					break;
				case WindowMode.FullScreen:
					WindowStyle = WindowStyle.None;
					ResizeMode = ResizeMode.NoResize;
					WindowState = WindowState.Maximized;
					break;
			}
		}

		/// <summary>
		/// In Reactive mode the model follows the worker's StatusChanged by itself; the other modes
		/// update from the UI timer. IntervalSync starts on a whole interval of the clock plus the
		/// configured delay.
		/// </summary>
		private void StartUpdates(ILorlerixConfig config)
		{
			if (config.UpdateMode == UpdateMode.Reactive)
			{
				return;
			}
			int periodMS = (int)(config.UpdateIntervalSeconds * 1000d);
			if (config.UpdateMode == UpdateMode.IntervalSync)
			{
				long nowMS = (long)IXMETRA.Timer.Now.TimeOfDay.TotalMilliseconds;
				int waitMS = (int)(periodMS - nowMS % periodMS) + config.UpdateSyncDelayMS;
				IXMETRA.Timer.UI.AddRepeat(waitMS, periodMS, UpdateTimer_Tick);
			}
			else
			{
				IXMETRA.Timer.UI.AddRepeat(periodMS, UpdateTimer_Tick);
			}
		}

		private void UpdateTimer_Tick(object sender, EventArgs e)
		{
			systemModel.Update();
		}

		private void App_TimeChanged(object sender, EventArgs e)
		{
			systemModel.TimeUpdate();
		}

		private void InputSystem_InputStateChanged(object sender, EventArgs e)
		{
			systemModel.SetCurrentCharSelection(InputSystem.InputState == TextInputState.Active);
		}

		private void worker_IdentifierChanged(object sender, EventArgs e)
		{
			systemModel.Message.Identifier = worker.Identifier;
		}

		private void ShowPage(Page page)
		{
			systemModel.ConstelPageVisible = page == Page.Constellation;
			systemModel.HeadingPageVisible = page == Page.Heading;
			systemModel.TargetPageVisible = page == Page.Target;

			Visibility constellation = page == Page.Constellation ? Visibility.Visible : Visibility.Collapsed;
			Visibility heading = page == Page.Heading ? Visibility.Visible : Visibility.Collapsed;
			Visibility target = page == Page.Target ? Visibility.Visible : Visibility.Collapsed;
			Visibility config = page == Page.Config ? Visibility.Visible : Visibility.Collapsed;
			constellationDay.Visibility = constellation;
			constellationNight.Visibility = constellation;
			headingDay.Visibility = heading;
			headingNight.Visibility = heading;
			targetDay.Visibility = target;
			targetNight.Visibility = target;
			configDay.Visibility = config;
			configNight.Visibility = config;

			if (page == Page.Config)
			{
				IXMETRA.IArray<IOSystemPortInfo> ports = App.IOSystem.GetPortList();
				configDay.SetPorts(ports);
				configNight.SetPorts(ports);
			}
		}

		private void ConstellationButton_Click(object sender, RoutedEventArgs e)
		{
			ShowPage(Page.Constellation);
		}

		private void HeadingButton_Click(object sender, RoutedEventArgs e)
		{
			ShowPage(Page.Heading);
		}

		private void TargetButton_Click(object sender, RoutedEventArgs e)
		{
			ShowPage(Page.Target);
		}

		private void ConfigButton_Click(object sender, RoutedEventArgs e)
		{
			ShowPage(Page.Config);
		}

		private void TargetInfoPanel_EditTarget(int id)
		{
			ShowPage(Page.Config);
			systemModel.Configuration.GoToTargetPage(id);
		}

		/// <summary>
		/// The map models lay out nothing until they know the size of the map panel; a collapsed
		/// panel reports zero and is ignored.
		/// </summary>
		private void TargetMap_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (e.NewSize.Width > 0 && e.NewSize.Height > 0)
			{
				systemModel.TargetMap.MapWidthPx = e.NewSize.Width;
				systemModel.TargetMap.MapHeightPx = e.NewSize.Height;
			}
		}

		private void TargetMapAnimated_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (e.NewSize.Width > 0 && e.NewSize.Height > 0)
			{
				systemModel.TargetMapAnimated.MapWidthPx = e.NewSize.Width;
				systemModel.TargetMapAnimated.MapHeightPx = e.NewSize.Height;
			}
		}

		private void ApplyDayNight()
		{
			bool night = worker.UserConfig.IsNightMode;
			daySet.Visibility = night ? Visibility.Collapsed : Visibility.Visible;
			nightSet.Visibility = night ? Visibility.Visible : Visibility.Collapsed;
		}

		private void DayButton_Click(object sender, RoutedEventArgs e)
		{
			worker.SetDayNightMode(!worker.UserConfig.IsNightMode);
			worker.SaveUserConfig();
			ApplyDayNight();
		}

		private void Configuration_ShutDownClick(object sender, EventArgs e)
		{
			shutDownDay.Visibility = Visibility.Visible;
			shutDownNight.Visibility = Visibility.Visible;
		}

		private void ShutDown_CancelClicked(object sender, EventArgs e)
		{
			shutDownDay.Visibility = Visibility.Collapsed;
			shutDownNight.Visibility = Visibility.Collapsed;
		}

		private void ShutDown_ShutdownButtonClicked(object sender, EventArgs e)
		{
			Close();
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			App.TimeChanged -= App_TimeChanged;
			InputSystem.InputStateChanged -= InputSystem_InputStateChanged;
			Worker concreteWorker = worker as Worker;
			if (concreteWorker != null)
			{
				concreteWorker.ShutDown();
			}
			StandardIOSystem ioSystem = App.IOSystem as StandardIOSystem;
			if (ioSystem != null)
			{
				ioSystem.Shutdown();
			}
		}
	}
}
