/*
 * Lets callers change the graph's border width through GraphBorderThickness, which reads and
 * writes the inner border element directly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using Dravonix.Model;
using Dravonix.Work;
using IXMETRA;

namespace Dravonix.View
{
    /// <summary>
    /// Interaction logic for GraphView-DARK.xaml
    /// </summary>
    public partial class GraphView_DARK : UserControl
    {
        /// <summary>
        /// This is a plain CLR property rather than a dependency property, so a XAML binding cannot
        /// target it.
        /// </summary>
        public Thickness GraphBorderThickness
        {
            get
            {
                return this.border.BorderThickness;
            }
            set
            {
                this.border.BorderThickness = value;
            }
        }

        public GraphView_DARK()
        {
            this.InitializeComponent();
        }
    }
}
