using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using IXMETRA;
using System.ComponentModel;
using Dravonix.Model;

namespace Dravonix.View
{
	public partial class TargetMapView : UserControl
	{
		public TargetMapView()
		{
			// Required to initialize variables
			InitializeComponent();
			// The list must exist before InitBubbles, because AddBubble adds to it.
			bubbles = new ArrayList<BubbleBase>();
			InitBubbles();
			this.DataContextChanged	+= new DependencyPropertyChangedEventHandler(TargetMapView_DataContextChanged);
		}

		private void InitBubbles()
		{
			// Pre-create a bunch of information bubbles so we don't have to switch objects in and out of the visual tree
			for(int i = 0; i <= 15; i++)
			{
				BubbleBase bubble = new BubbleBase();
				bubble.Label = string.Format("{0}", i);
				AddBubble(bubble);
			}

			// Keep the pre-created bubbles hidden until an update places them
			foreach(UIElement child in trackPlotGrid.Children)
			{
				if(child is TestBubble)
					child.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// Marker width and height in pixels; positions are offset by half of this to centre
		/// markers.
		/// </summary>
		private static double bubbleSymbolSize = 12;

		private void AddBubble(BubbleBase bubble)
		{
			// Each bubble gets its own TestBubble, linked through DataContext, which SetBubble
			// uses to find it again.
			bubbles.Add(bubble);
			TestBubble child = new TestBubble();
			child.DataContext = bubble;
			Canvas.SetLeft(child, bubble.X);
			Canvas.SetTop(child, bubble.Y);
			Binding zOrderBinding = new Binding("ZOrder");
			zOrderBinding.Source = child;
			child.SetBinding(Canvas.ZIndexProperty, zOrderBinding);
			Binding opacityBinding = new Binding("Opacity");
			opacityBinding.Source = child;
			child.SetBinding(Canvas.OpacityProperty, opacityBinding);
			child.Width = bubbleSymbolSize;
			child.Height = bubbleSymbolSize;
			trackPlotGrid.Children.Add(child);
		}

		private void SetBubble(BubbleBase bubble)
		{
			// Matching is by Label, so two incoming bubbles with the same label update one marker.
			// An unknown label adds a new marker.
			BubbleBase me = bubbles.FirstOrDefault(b => (string.Compare(b.Label, bubble.Label) == 0));
			if(me == null)
			{
				AddBubble(bubble);
				return;
			}
			me.X = bubble.X;
			me.Y = bubble.Y;
			me.Visibility = bubble.Visibility;
			me.ZOrder = bubble.ZOrder;
			me.Label = bubble.Label;
			// Shown opacity is half the source value, so 1.0 becomes 0.5.
			me.Opacity = bubble.Opacity * 0.5;
			foreach(UIElement child in trackPlotGrid.Children)
			{
				UserControl uc = child as UserControl;
				if(uc != null && object.ReferenceEquals(uc.DataContext, me))
				{
					uc.Visibility = me.Visibility;
					uc.Opacity = me.Opacity;
					// This centres the marker on the point: X = 100 gives Left = 94.
					Canvas.SetLeft(uc, bubble.X - bubbleSymbolSize * 0.5);
					Canvas.SetTop(uc, bubble.Y - bubbleSymbolSize * 0.5);
				}
			}
		}

		/// <summary>
		/// When our data context changes, listen for notifications of the context changing.
		/// </summary>
		void TargetMapView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// A null context, or one without change notification, is never subscribed to.
			if(DataContext != null)
			{
				INotifyPropertyChanged npc = DataContext as INotifyPropertyChanged;
				if(npc != null)
				{
					npc.PropertyChanged += new PropertyChangedEventHandler(changer_PropertyChanged);
				}
			}
		}

		bool updatePending;
		/// <summary>
		/// When my data context needs to update, run the update through the dispatcher at idle priority.
		/// </summary>
		void changer_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only the Bubbles property triggers a redraw. Other property changes are ignored.
			if(e.PropertyName == "Bubbles")	// when we get an invalidation of Bubbles
			{
				if(this.Dispatcher == null)	// and there's no dispatcher
				{
					PerformUpdate();	// simply perform the update NOW.
				}
				else							// otherwise if there is a dispatcher...
				{
					// Any number of notifications before the idle callback runs are merged into
					// one update.
					if(!updatePending)		// make sure we don't queue another update while one is pending
					{
						updatePending = true;	// then mark this so we don't do it again until current finishes
						this.Dispatcher.BeginInvoke((System.Action)(() =>
						{
							PerformUpdate();	// then call it when the application is idle.
							// The flag is cleared only after the update, so notifications raised
							// during it don't queue another.
							updatePending = false;
						}), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
					}
				}
			}
		}

		ArrayList<BubbleBase> bubbles;
		/// <summary>
		/// When we get notification that we should update, call a routine that will update the bubbles' location
		/// appropriately.
		/// </summary>
		private void PerformUpdate()
		{
			// Hide every marker first, so bubbles missing from this update stay hidden.
			foreach(UIElement child in trackPlotGrid.Children)
			{
				if(child is TestBubble)
					child.Visibility = Visibility.Hidden;
			}
			TargetMapBase tmb = this.DataContext as TargetMapBase;
			// Until the grid has a nonzero height, no markers are placed and all stay hidden.
			if(tmb != null && trackPlotGrid.ActualHeight > 0)
			{
				foreach(BubbleBase bubble in tmb.Bubbles)
				{
					SetBubble(bubble);
				}
			}
		}
	}
}
