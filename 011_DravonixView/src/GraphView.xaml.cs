/*
 * Code-behind for the GraphView user control, exposing the thickness of its named border element
 * as GraphBorderThickness.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Dravonix.View
{
    public partial class GraphView : UserControl 
    {
        public GraphView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// A plain CLR property, not a dependency property, so it cannot serve as a binding target.
        /// </summary>
        public Thickness GraphBorderThickness
        {
            get { return border.BorderThickness; }
            set { border.BorderThickness = value; }
        }

    }

    
}
