/*
 * Holds one labelled, positioned map item for data binding. Each property setter passes its
 * backing field by ref, with the property name as a string, to the inherited Update helpers, and
 * Clone builds a separate copy straight from the fields.
 */
using System.Windows;

namespace Dravonix.Model
{
    public class SVBase: BaseViewModel
    {
        /// <summary>
        /// Writes the field directly instead of going through UpdateEnum, so construction raises no
        /// change notification for Visibility.
        /// </summary>
        public SVBase()
        {
            visibility = Visibility.Visible;
        }

        /// <summary>
        /// Copies the backing fields instead of calling the setters, so building the copy raises no
        /// notifications; azi is not copied, so the clone's Azimuth starts at 0.
        /// </summary>
        public SVBase Clone()
        {
            SVBase item = new SVBase();

            item.label = this.label;
            item.x = this.x;
            item.y = this.y;

            item.visUsed = this.visUsed;
            item.visNotUsed = this.visNotUsed;
            item.zOrder = this.zOrder;
            item.visibility = this.visibility;

            item.directionMode = this.directionMode;
            item.direction = this.direction;
            return item;
        }

        public string Label
        {
            get { return label; }
            // The string passed here must match the property name, so renaming a property means
            // changing its literal as well; the same holds for every setter below.
            set {UpdateString(ref label, value, "Label");}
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

        public Visibility VisUsed
        {
            get { return visUsed; }
            set { UpdateEnum(ref visUsed, value, "VisUsed"); }
        }

        public Visibility VisNotUsed
        {
            get { return visNotUsed; }
            set { UpdateEnum(ref visNotUsed, value, "VisNotUsed"); }
        }

        public Visibility Visibility
        {
            get { return visibility; }
            set { UpdateEnum(ref visibility, value, "Visibility"); }
        }
 
        public int ZOrder
        {
            get { return zOrder; }
            set { UpdateStruct(ref zOrder, value, "ZOrder"); }
        }

        public double Direction
        {
            get { return direction; }
            set { UpdateStruct(ref direction, value, "Direction"); }
        }

        public SVDirection DirectionMode
        {
            get { return directionMode; }
            set { UpdateEnum(ref directionMode, value, "DirectionMode"); }
        }

        public double Azimuth
        {
            get { return azi; }
            set { UpdateStruct(ref azi, value, "Azimuth"); }
        }

        string label;
        double x;
        double y;
        Visibility visUsed;
        Visibility visNotUsed;
        int zOrder;
        Visibility visibility;
        double direction;
        SVDirection directionMode;
        double azi;
    }
}
