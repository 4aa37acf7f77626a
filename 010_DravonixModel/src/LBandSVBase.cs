/*
 * A bindable model of one display symbol carrying a label, position, visibility, z-order and
 * opacity. It implements IDisplaySymbol so that DisplaySymbol can place it on a canvas and update
 * it. Each setter goes through the base helper that matches its field type.
 */
using System.Windows;

namespace Dravonix.Model
{
    public class LBandSVBase : BaseViewModel, IDisplaySymbol
    {
        string label;
        double x;
        double y;
        Visibility visibility;
        int zOrder;
        double opacity;

        public LBandSVBase()
            : base()
        {
            // Opacity starts at 1, fully opaque. The other fields keep their defaults: X and Y are
            // 0, which is the canvas centre under DisplaySymbol's mapping, and Visibility is
            // Visible, the enum's zero value.
            opacity = 1;
        }

        public string Label
        {
            get
            {
                return label;
            }
            set
            {
                UpdateString(ref label, value, "Label");
            }
        }

        /// <summary>
        /// DisplaySymbol treats X and Y as normalised when reading them. UpdateSymbol, however,
        /// writes pixel values into the target's X and Y.
        /// </summary>
        public double X
        {
            get
            {
                return x;
            }
            set
            {
                UpdateStruct(ref x, value, "X");
            }
        }

        public double Y
        {
            get
            {
                return y;
            }
            set
            {
                UpdateStruct(ref y, value, "Y");
            }
        }

        public Visibility Visibility
        {
            get
            {
                return visibility;
            }
            set
            {
                UpdateEnum(ref visibility, value, "Visibility");
            }
        }

        /// <summary>
        /// ZOrder is bound to Panel.ZIndex only when AddSymbolToCanvas is asked to bind z-order,
        /// while UpdateSymbol always copies it.
        /// </summary>
        public int ZOrder
        {
            get
            {
                return zOrder;
            }
            set
            {
                UpdateStruct(ref zOrder, value, "ZOrder");
            }
        }

        /// <summary>
        /// Value between 0.0 and 1.0 where 1.0 is fully opaque and 0.0 is hidden
        /// </summary>
        public double Opacity
        {
            get
            {
                return opacity;
            }
            set
            {
                UpdateStruct(ref opacity, value, "Opacity");
            }
        }

    }
}
