/*
 * Describes a beam by name and longitude and places it over the equator at a fixed height for
 * visibility calculations. It reads and writes itself as Name and Longitude child values of an XML
 * element, with the longitude in degrees.
 */
using System;
using IXMETRA.Coord;
using IXMETRA;
using IXMETRA.IO.NMEA;
using System.Xml.Linq;

namespace Dravonix.Work
{
    public struct LBandBeam
    {
        static double DefaultHeight = 35853e3; //geostationary altitude

        string name;
        SLongitude longitude;

        public LBandBeam(string name, SLongitude longitude)
        {
            this.name = name;
            this.longitude = longitude;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public SLongitude Longitude
        {
            get { return longitude; }
            set { longitude = value; }
        }

        public double Height
        {
            get { return DefaultHeight; }
        }

        /// <summary>
        /// Builds a geographic point at latitude zero, the stored longitude and the fixed height.
        /// LBandBeams converts this point to elevation and azimuth.
        /// </summary>
        public Geog Location
        {
            get { return new Geog(Latitude.Zero, new IXMETRA.Coord.Longitude(Longitude.AsAngle), Height); }
        }

        /// <summary>
        /// Returns true on success. When reading fails and throwIfFails is false it returns false,
        /// and Name may already hold the new value. Because this is a struct, the call changes only
        /// the variable it is made on.
        /// </summary>
        public bool ReadContentFrom(XElement element, bool throwIfFails)
        {
            try
            {
                QuickXML xReader = QuickXML.Reader(element);

                string name;
                xReader.GetStringValue(element, "Name", true, out name);
                this.Name = name;

                double longitudeValue;
                xReader.GetRealValue(element, "Longitude", true, out longitudeValue);
                this.Longitude = SLongitude.FromDegrees(longitudeValue);
            }
            catch (Exception ex)
            {
                if (throwIfFails)
                { throw ex; }
                else
                {
                    return false;
                }
            }

            return true;
        }

        public void WriteContentTo(XElement element)
        {
            QuickXML xWriter = QuickXML.Writer(element);
            xWriter.AddStringTag(element, "Name", this.Name);
            xWriter.AddRealTag(element, "Longitude", this.Longitude.AsDegree.Value);
        }

        public override string ToString()
        {
            return string.Format("{0}, {1}", name, longitude);
        }

        /// <summary>
        /// Equal when the names match under string.Compare, a culture-sensitive comparison, and the
        /// longitudes are equal under the != operator of SLongitude.
        /// </summary>
        public bool IsTheSameAs(LBandBeam def)
        {
            if(string.Compare(def.name, this.name) != 0)
            { return false; }

            if (def.longitude != this.longitude)
            { return false; }

            return true;
        }

    }
}
