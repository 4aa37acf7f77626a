/*
 * Reads a field code and eight characters from a Message, then stores a single precision digit for
 * latitude, longitude or altitude, taken from a fixed position in those characters.
 */
using System;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.Device.VeltaVel
{
    public class NMEAFORMAT : Lorlerix.API.NMEAFORMATInfo, IWelterexInfo
    {
        public static string Type = "NmeaPrecision";
        public static int Ident = 1861;

        public NMEAFORMAT()
            : base(NMEAFORMAT.Type)
        {
            this.Zero();
        }

        public void Zero()
        {
        }

        public virtual bool SetFrom(Message message)
        {
            bool flag = true;
            try
            {
                IXMETRA.IO.Bytes bytes = message.Data;
                BytesReader bytesReader = new BytesReader(bytes);
                OrderedBinaryReader orderedBinaryReader = new OrderedBinaryReader((System.IO.Stream)bytesReader, ByteOrder.PC);
                this.When = message.When;
                // The field code is read as one value and cast through int into eGeoField.
                this._field = (eGeoField)(int)orderedBinaryReader.ReadULong();
                // The eight characters fill the same prec array on every call; only indices 1 and
                // 3 are used afterwards.
                for (int index = 0; index < 8; ++index)
                {
                    this.prec[index] = orderedBinaryReader.ReadChar();
                }
                // Precision is stored only for alt, lon and the value 0; any other field code
                // leaves all three precision values unchanged.
                if (this.Field == eGeoField.alt || (int)this.Field == 0 || this.Field == eGeoField.lon)
                    this.setPrecision(this._field, this.prec);
            }
            catch (Exception)
            {
                flag = false;
            }
            if (!flag)
                this.Zero();
            return flag;
        }


        public eGeoField Field
        {
            get
            {
                return this._field;
            }
        }

        public uint PrecisionLat
        {
            get
            {
                return this.precision_Lat;
            }
        }

        public uint PrecisionLon
        {
            get
            {
                return this.precision_Lon;
            }
        }

        public uint PrecisionAlt
        {
            get
            {
                return this.precision_Alt;
            }
        }

        /// <summary>
        /// Convert.ToByte parses the chosen character as a decimal number, so '5' gives 5. A
        /// non-digit throws FormatException, which SetFrom catches and turns into false.
        /// </summary>
        public void setPrecision(eGeoField field, char[] prec)
        {
            switch (field)
            {
                case eGeoField.lat:
                    // Latitude and longitude both take their digit from index 3, while altitude
                    // uses index 1.
                    this.precision_Lat = Convert.ToByte(Convert.ToString(prec[3]));
                    break;
                case eGeoField.lon:
                    this.precision_Lon = Convert.ToByte(Convert.ToString(prec[3]));
                    break;
                case eGeoField.alt:
                    this.precision_Alt = Convert.ToByte(Convert.ToString(prec[1]));
                    break;
            }
        }
        uint precision_Lat;
        uint precision_Lon;
        uint precision_Alt;

        eGeoField _field;
        /// <summary>
        /// Sized 8 to match the character loop in SetFrom.
        /// </summary>
        char[] prec = new char[8];

    }
}
