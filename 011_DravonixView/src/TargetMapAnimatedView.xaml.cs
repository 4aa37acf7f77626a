/*
 * Draws small TestBubble markers on trackPlotGrid and moves them to follow the Bubbles list of a
 * TargetMapAnimatedBase DataContext. The constructor creates sixteen hidden markers labelled 0 to
 * 15 and subscribes to DataContextChanged, which in turn subscribes to the new context's
 * PropertyChanged. On each Bubbles notification every marker is hidden. SetBubble then matches
 * each model bubble by label to a stored BubbleBase, copies its values and repositions the marker
 * whose DataContext is that stored object.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using System.Linq;

using IXMETRA;

using Dravonix.Model;
using Dravonix.Work;

namespace Dravonix.View
{
  /// <summary>
  /// Interaction logic for TargetMapAnimatedView.xaml
  /// </summary>
  public partial class TargetMapAnimatedView : UserControl
  {
    /// <summary>
    /// Side length of every marker. SetBubble subtracts half of it so that the marker is centred on
    /// the bubble's point.
    /// </summary>
    private static double bubbleSymbolSize=12;

    /// <summary>
    /// Holds the BubbleBase objects that serve as the markers' DataContext; SetBubble searches this
    /// list by Label.
    /// </summary>
    private ArrayList<BubbleBase> bubbles;

    public TargetMapAnimatedView()
    {
      InitializeComponent();

      bubbles = new ArrayList<BubbleBase>();
      InitBubbles();
      DataContextChanged +=
         new DependencyPropertyChangedEventHandler(TargetMapView_DataContextChanged);
    }

    private void InitBubbles()
    {
      for (int i = 0; i <= 15; i++)
      {
        var bb = new BubbleBase();
        bb.Label = String.Format("{0}", i);
        AddBubble(bb);
      }

      // Markers stay hidden until a Bubbles notification arrives while the grid has been laid out.
      foreach (UIElement item in trackPlotGrid.Children)
        if (item is TestBubble)
          item.Visibility = Visibility.Hidden;
    }

    private void AddBubble(BubbleBase bubble)
    {      
      bubbles.Add(bubble);
      var b = new TestBubble();
      b.DataContext = bubble;

      Canvas.SetLeft(b, bubble.X);
      Canvas.SetTop(b, bubble.Y);

      Binding binding;

      binding = new Binding("ZOrder");
      binding.Source = b;
      b.SetBinding(Canvas.ZIndexProperty, binding);

      binding = new Binding("Opacity");
      binding.Source = b;
      b.SetBinding(Canvas.OpacityProperty, binding);

      b.Width = bubbleSymbolSize;
      b.Height = bubbleSymbolSize;

      trackPlotGrid.Children.Add(b);
    }

    private void SetBubble(BubbleBase bubble)
    {
      // find the data 
      var b = bubbles.FirstOrDefault(x => String.Compare(x.Label, bubble.Label) == 0);
      // not found? 
      if (b == null)
      {
        // A label that has no stored match gets a new marker, placed at the raw X and Y without
        // the centring offset.
        AddBubble(bubble);
        return;
      }

      b.X = bubble.X;
      b.Y = bubble.Y;
      b.Visibility = bubble.Visibility;
      b.ZOrder = bubble.ZOrder;
      b.Label = bubble.Label;
      // The stored opacity is half the model's, so 0.8 becomes 0.4, and the marker receives this
      // halved value.
      b.Opacity = bubble.Opacity*0.5;

      foreach (UIElement item in trackPlotGrid.Children){
         
        var u = item as UserControl;
        if(u==null)
          continue;
        
        if (object.ReferenceEquals(u.DataContext, b))
        {
          u.Visibility = b.Visibility;
          u.Opacity = b.Opacity;

          // For X=100 and Y=50, the marker's top-left goes to (94, 44), which centres the 12-unit
          // symbol on the point.
          Canvas.SetLeft(u, bubble.X - bubbleSymbolSize * 0.5);
          Canvas.SetTop(u, bubble.Y - bubbleSymbolSize * 0.5);
        }
      }
    }

    void TargetMapView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (DataContext != null)
      {
        INotifyPropertyChanged changer = DataContext as INotifyPropertyChanged;
        if (changer == null)
          return;

        changer.PropertyChanged +=
              new PropertyChangedEventHandler(changer_PropertyChanged);
      }
    }

    void changer_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "Bubbles")
      {
        foreach (UIElement item in this.trackPlotGrid.Children)
          if (item is TestBubble)
            item.Visibility = Visibility.Hidden;

        var m = DataContext as TargetMapAnimatedBase;
        // Returns early, leaving every marker hidden, when the context is not a
        // TargetMapAnimatedBase or the grid has no height yet.
        if (m == null || trackPlotGrid.ActualHeight <= 0.0)
          return;

        foreach (var bb in m.Bubbles)
          SetBubble(bb);
      }
    }

  }
}
