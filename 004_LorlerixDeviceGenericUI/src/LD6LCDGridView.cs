/*
 * A Grid with a fixed layout of two rows and four columns, centred horizontally, aligned to the
 * top and given a 2-unit margin on every side. The constructor builds the row and column
 * definitions through the two public methods.
 */
namespace Lorlerix.Device.Generic.UI {
    using System.Windows;
    using System.Windows.Controls;
    
    
    /// <summary>
    /// LD6LCDGridView
    /// </summary>
    public class LD6LCDGridView : System.Windows.Controls.Grid {

        /// <summary>
        /// Initializes the LD6LCDGridView class.
        /// </summary>
        /// <returns>Nothing.</returns>
        public LD6LCDGridView() {
            this.Margin = new System.Windows.Thickness(2D, 2D, 2D, 2D);
            this.HorizontalAlignment = HorizontalAlignment.Center;
            this.VerticalAlignment = VerticalAlignment.Top;
            // Each call appends definitions, so calling either method again after construction
            // adds rows or columns instead of replacing them.
            this.createRowDefinitions();
            this.createColumnDefinitions();
        }
        
        /// <summary>
        /// Creates the row definitions.
        /// </summary>
        /// <returns>Nothing.</returns>
        public void createRowDefinitions() {
            RowDefinition row1 = new RowDefinition();
            row1.Name = "Row1";
            this.RowDefinitions.Add(row1);
            RowDefinition row2 = new RowDefinition();
            row2.Name = "Row2";
            this.RowDefinitions.Add(row2);
        }
        
        /// <summary>
        /// Creates the column definitions.
        /// </summary>
        /// <returns>Nothing.</returns>
        public void createColumnDefinitions() {
            // New column definitions default to star width, so the four columns split the
            // available width equally; the two rows share the height in the same way.
            ColumnDefinition col1 = new ColumnDefinition();
            this.ColumnDefinitions.Add(col1);
            ColumnDefinition col2 = new ColumnDefinition();
            this.ColumnDefinitions.Add(col2);
            ColumnDefinition col3 = new ColumnDefinition();
            this.ColumnDefinitions.Add(col3);
            ColumnDefinition col4 = new ColumnDefinition();
            this.ColumnDefinitions.Add(col4);
        }
    }
}
