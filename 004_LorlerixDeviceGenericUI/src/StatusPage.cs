/*
 * Builds, in code, a page with a previous button, a Frame and a next button laid out in one row of
 * a fixed-size grid. The two buttons step CurrentIndex backward or forward through the StatusPages
 * list of URIs, wrapping at both ends, and load the chosen URI into the frame. Pages can be added,
 * removed or replaced as a whole list without CurrentIndex or the frame being touched. For that
 * reason, the click handlers re-check the index against the list's size on every click.
 */
namespace Lorlerix.Device.Generic.UI
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using Lorlerix.API.Logging;



    public class StatusPage : Page
    {
        private List<Uri> statusPages;
        /// <summary>
        /// Index of the page last loaded, starting at 0 before anything is shown. With two or more
        /// pages, the first next click loads index 1 and the first previous click loads the last
        /// page.
        /// </summary>
        private int CurrentIndex;
        private Frame frame;

        public StatusPage()
        {
            // The list must exist before any click, because both handlers read its Count.
            this.StatusPages = new List<Uri>();
            this.CreateUI();
        }

        public void CreateUI()
        {
            Grid grid = new Grid();
            grid.Margin = new Thickness(2.0);
            grid.Height = 120;
            grid.Width = 284.2;
            grid.MaxWidth = 284.2;
            grid.MaxHeight = 120;
            this.createRowDefinitions(grid);
            this.createColumnDefinitions(grid);

            Button previousButton = new Button();
            previousButton.Click += new RoutedEventHandler(this.Previous_Click);
            // Rotating the layout turns each button's text to run vertically in its narrow side
            // column.
            previousButton.LayoutTransform = new System.Windows.Media.RotateTransform(-90);
            previousButton.Content = "previous";
            Grid.SetRow(previousButton, 0);
            Grid.SetColumn(previousButton, 0);
            grid.Children.Add(previousButton);
            
            frame = new Frame();
            Grid.SetRow(frame, 0);
            Grid.SetColumn(frame, 1);
            grid.Children.Add(frame);

            Button nextButton = new Button();
            nextButton.Click += new RoutedEventHandler(this.Next_Click);
            nextButton.LayoutTransform = new System.Windows.Media.RotateTransform(90);
            nextButton.Content = "next";
            Grid.SetRow(nextButton, 0);
            Grid.SetColumn(nextButton, 2);
            grid.Children.Add(nextButton);
            this.Content = grid;
        }

        /// <summary>
        /// It adds status rows to grid, currently 1
        /// </summary>
        /// <param name="grid">The grid in which the rows are added to</param>
        public void createRowDefinitions(Grid grid)
        {
            RowDefinition row1 = new RowDefinition();
            // There is only this one 60-pixel row, so the controls fill the top half of the
            // 120-pixel grid.
            row1.Height = new GridLength(60.0);
            row1.MaxHeight = 60.0;
            row1.Name = "Row1";
            grid.RowDefinitions.Add(row1);
        }

        /// <summary>
        /// Adds the three status columns to the grid
        /// </summary>
        /// <param name="grid">The grid in which the columns are added to</param>
        public void createColumnDefinitions(Grid grid)
        {
            ColumnDefinition column1 = new ColumnDefinition();
            column1.Width = new GridLength(90.0);
            // MaxWidth 57 caps the 90-pixel width, so each side column is 57 pixels wide. The
            // star-sized middle column takes the rest of the 284.2-pixel grid, which is 170.2
            // pixels.
            column1.MaxWidth = 57.0;
            grid.ColumnDefinitions.Add(column1);

            ColumnDefinition column2 = new ColumnDefinition();
            grid.ColumnDefinitions.Add(column2);

            ColumnDefinition column3 = new ColumnDefinition();
            column3.Width = new GridLength(90.0);
            column3.MaxWidth = 57.0;
            grid.ColumnDefinitions.Add(column3);
        }

        private void Previous_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (StatusPages.Count > 0)
                {
                    // Jumps to the last page when at the first, and also when removals have left
                    // CurrentIndex past the end. Example with three pages: index 0 gives 2, and
                    // index 2 gives 1.
                    if (this.CurrentIndex == 0 || this.CurrentIndex > StatusPages.Count - 1)
                    {
                        this.CurrentIndex = StatusPages.Count - 1;
                    }
                    else
                    {
                        this.CurrentIndex--;
                    }

                    if (this.frame != null)
                    {
                        frame.Source = StatusPages[this.CurrentIndex];
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, as a trace event, and the click otherwise
                // does nothing.
                EventReport er = new EventReport("Caught Exception", EventType.Trace, "System", ex.Message);
                EventLogger.TheEventLog.Add(er);
            }
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (StatusPages.Count > 0)
                {
                    // Using >= also resets an index left out of range by removals: with two pages
                    // and CurrentIndex 2, the next page is index 0.
                    if (this.CurrentIndex >= StatusPages.Count - 1)
                    {
                        this.CurrentIndex = 0;
                    }
                    else
                    {
                        this.CurrentIndex++;
                    }

                    frame.Source = StatusPages[this.CurrentIndex];
                }
            }
            catch (Exception ex)
            {
                EventReport er = new EventReport("Caught Exception", EventType.Trace, "System", ex.Message);
                EventLogger.TheEventLog.Add(er);
            }
        }

        public void AddStatusPage(Uri StatusPage)
        {
            this.StatusPages.Add(StatusPage);
        }

        /// <summary>
        /// List.Remove drops only the first equal URI and does nothing when none matches.
        /// </summary>
        public void RemoveStatusPage(Uri StatusPage)
        {
            this.StatusPages.Remove(StatusPage);
        }

        public void RemoveStatusPage(int index)
        {
            // An out-of-range index throws here, outside the handlers' catch blocks.
            this.StatusPages.RemoveAt(index);
        }

        /// <summary>
        /// The setter stores the caller's list by reference and keeps CurrentIndex, so the next
        /// click applies the old index to the new list.
        /// </summary>
        public List<Uri> StatusPages
        {
            get { return this.statusPages; }
            set { 
                this.statusPages = value;
            }
        }
    }
}
