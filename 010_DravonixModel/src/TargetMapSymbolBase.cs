/*
 * Bindable state for a symbol drawn on the target map: label, position, two visibility values,
 * drawing order and opacity. Each setter passes its field by reference, along with its own
 * property name, to a BaseViewModel helper chosen by the field's kind (string, struct or enum).
 * New symbols start with an empty label at the origin, visible and enabled, with ZOrder -1 and
 * full opacity.
 */
using IXMETRA;
using System.Windows;

namespace Dravonix.Model
{
    public class TargetMapSymbolBase : BaseViewModel, IDisplaySymbol
    {
        private string label;
        private double x;
        private double y;
        private Visibility visibility;
        /// <summary>
        /// Kept separately from Visibility, so a symbol has two independent visibility values.
        /// </summary>
        private Visibility enabledVisibility;
        private int zOrder;
        private double opacity;

        public TargetMapSymbolBase()
        {
            this.label = "";
            this.x = 0;
            this.y = 0;
            this.visibility = Visibility.Visible;
            this.enabledVisibility = Visibility.Visible;
            this.zOrder = -1;
            this.opacity = 1.0;
        }

        public string Label
        {
            get { return label; }
            // The name string must stay equal to the property name, because it is what the helper
            // receives for this property.
            set { UpdateString(ref label, value, "Label"); }
        }

        public double X
        {
            get { return x; }
            set { UpdateStruct(ref x, value, "X"); }
        }

        public double Y
        {
            get { return y; }
            set { UpdateStruct(ref y, value, "Y"); }
        }

        public Visibility Visibility
        {
            get { return visibility; }
            set { UpdateEnum(ref visibility, value, "Visibility"); }
        }

        public Visibility EnabledVisibility
        {
            get { return enabledVisibility; }
            set { UpdateEnum(ref enabledVisibility, value, "EnabledVisibility"); }
        }

        public int ZOrder
        {
            get { return zOrder; }
            set { UpdateStruct(ref zOrder, value, "ZOrder"); }
        }

        public double Opacity
        {
            get { return opacity; }
            set { UpdateStruct(ref opacity, value, "Opacity"); }
        }
    }
}
