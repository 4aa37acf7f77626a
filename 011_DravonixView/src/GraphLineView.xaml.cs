/*
 * Redraws up to three graph paths whenever the bound model reports a change to "Lines". When the
 * DataContext changes, the control subscribes to PropertyChanged if the new context supports it.
 * Each "Lines" notification queues one update on the dispatcher at idle priority. That update
 * reads the model as a LineGraphBase and gives Path1, Path2 or Path3 a new geometry, matching each
 * line by its Ident.
 */
using System;
using Dravonix.Model;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace Dravonix.View
{
  public partial class GraphLineView : UserControl
  {
    public GraphLineView()
    {
      InitializeComponent();
      DataContextChanged += new DependencyPropertyChangedEventHandler(ConstellationView_DataContextChanged);
    }
    void ConstellationView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (DataContext != null)
      {
        INotifyPropertyChanged changer = DataContext as INotifyPropertyChanged;

        if (changer != null)
        {

          changer.PropertyChanged += new PropertyChangedEventHandler(changer_PropertyChanged);
        }
      }
    }

    bool updatePending = false;

    void changer_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "Lines")
      {
        if (Dispatcher == null)
        {
          // With no dispatcher the update runs at once, on the thread that raised the
          // notification.
          PerformUpdate();
        }
        else
        {
          // Merges bursts of notifications. While one update is queued, later ones are dropped,
          // and the queued update reads whatever Lines holds when it finally runs.
          if (!updatePending)
          {
            updatePending = true;
            Dispatcher.BeginInvoke(new Action(() =>
            {
              PerformUpdate();
              updatePending = false;
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
          }
        }
      }
    }
    void PerformUpdate()
    {
      LineGraphBase b = DataContext as LineGraphBase;
      if (b != null)
      {
        foreach (StandardGraphLine line in b.Lines)
        {
          // Only idents 1, 2 and 3 have a path. Lines with any other Ident are skipped, and a path
          // with no matching line keeps its previous DataContext.
          if (line.Ident == 1)
          {
            Path1.DataContext = GetLineGraphBase(line);
          }
          else if (line.Ident == 2)
          {
            Path2.DataContext = GetLineGraphBase(line);
          }
          else if (line.Ident == 3)
          {
            Path3.DataContext = GetLineGraphBase(line);
          }
        }
      }
    }

    LineGraphLineBase GetLineGraphBase(StandardGraphLine line)
    {
      // The geometry is built for the control's size at the moment the update runs, so it follows
      // ActualWidth and ActualHeight at idle time.
      return new LineGraphLineBase(line.Ident) { StreamGeometry = line.CreateStreamGeometry(ActualWidth, ActualHeight) };
    }
  }
}
