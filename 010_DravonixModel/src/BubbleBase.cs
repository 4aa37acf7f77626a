using System.Windows;

namespace Dravonix.Model
{
    /// <summary>
    /// A shape on the Lorlerixition grid.
    /// </summary>
    public class BubbleBase : BaseViewModel, IDisplaySymbol
    {
        /// <summary>
        /// Display label.
        /// </summary>
        string label;

        /// <summary>
        /// Position on grid tile.
        /// </summary>
        double x;
        double y;

        /// <summary>
        /// Visibility of the item.
        /// </summary>
        Visibility visibility;

        /// <summary>
        /// Display depth, where lower numbers are displayed above higher numbers.
        /// </summary>
        int zOrder;

        /// <summary>
        /// Gets or sets transparency, where zero is invisible and 100% is opaque.
        /// </summary>
        double opacity;


        /// <summary>
        /// Clones the shape.
        /// </summary>
        /// <returns>Clone</returns>
        public BubbleBase Clone()
        {
            // Sets the fields directly, so the copy raises no change notifications.
            return new BubbleBase() 
            { 
                label      = label,      
                x          = x,          
                y          = y,          
                visibility = visibility, 
                zOrder     = zOrder,
                opacity    = opacity,
            };
        }


        /// <summary>
        /// Gets or sets display label.
        /// </summary>
        public string Label 
        { 
            get
            {
                return label;
            }
            set
            {
                UpdateString( ref label, value, "Label" ); 
            }
        }


        /// <summary>
        /// IDisplaySymbol position on grid tile.
        /// </summary>
        public double X 
        { 
            get
            {
                return x;
            }
            set
            {
                UpdateStruct( ref x, value, "X" ); 
            }
        }


        /// <summary>
        /// Gets or sets the y-co-ordinate.
        /// </summary>
        /// <seealso cref="X"/>
        public double Y 
        { 
            get
            {
                return y;
            }
            set
            {
                UpdateStruct( ref y, value,  "Y" ); 
            }
        }


        /// <summary>
        /// Gets or sets visibility of the item.
        /// </summary>
        public Visibility Visibility 
        { 
            get
            {
                return visibility;
            }
            set
            {
                UpdateEnum( ref visibility, value, "Visibility" ); 
            }
        }


        /// <summary>
        /// Gets or sets display depth, where lower numbers are displayed above higher numbers.
        /// </summary>
        public int ZOrder 
        { 
            get
            {
                return zOrder;
            }
            set
            {
                UpdateStruct( ref zOrder, value, "ZOrder" ); 
            }
        }


        /// <summary>
        /// Gets or sets transparency, where zero is invisible and 100% is opaque.
        /// </summary>
        public double Opacity 
        { 
            get
            {
                return opacity;
            }
            set
            {
                UpdateStruct( ref opacity, value, "Opacity" ); 
            }
        }
    }
}
