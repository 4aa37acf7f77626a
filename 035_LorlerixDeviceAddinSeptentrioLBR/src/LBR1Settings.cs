/*
 * Wraps an AssemblySettings store with typed properties for the addin's control connection, alarm
 * ages, unit, service code and current beam. Each getter reads a string by key and falls back to a
 * default. Numeric getters go through ParseDouble, so a stored value that can't be parsed also
 * gives that default. Each setter writes the value and saves the store at once, so every
 * assignment is persisted as soon as it is made.
 */
using Lorlerix.Utils;
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.DeviceAddin.SeptentrioLBR1
{
    /// <summary>
    /// Device addin settings stuff
    /// </summary>
    public class LBR1Settings
    {
        /// <summary>
        /// Backing store supplied by the caller; every property reads and writes through it by key.
        /// </summary>
        AssemblySettings realSettings;

        /// <summary>
        /// Ctor
        /// </summary>
        public LBR1Settings(AssemblySettings realSettings)
        {
            this.realSettings = realSettings;
        }

        public AssemblySettings AssemblySettings { get { return realSettings; } }

        public virtual string ControlHost
        {
            get
            {
                return realSettings.Read("controlHost", "localhost");
            }

            set
            {
                realSettings["controlHost"] = value;
                realSettings.Save();
            }
        }

        public virtual int ControlPort
        {
            get
            {
                string defaultValue = "9004";
                // The stored text is parsed as a double and then truncated to int: "9004.7" gives
                // 9004, and "abc" gives the default 9004.
                return (int)ParseDouble(realSettings.Read("controlPort", defaultValue), 9004);
            }

            set
            {
                realSettings["controlPort"] = value.ToString();
                realSettings.Save();
            }
        }

        public double CtrlErrorAge
        {
            get
            {
                return ParseDouble(realSettings.Read("ctrlError", "30"), 30);
            }

            set
            {
                realSettings["ctrlError"] = value.ToString();
                realSettings.Save();
            }
        }

        public double LBandErrorAge
        {
            get
            {
                // Stored under the key rtcmError rather than a key matching the property name; the
                // default is 90.
                return ParseDouble(realSettings.Read("rtcmError", "90"), 90);
            }

            set
            {
                realSettings["rtcmError"] = value.ToString();
                realSettings.Save();
            }
        }

        public double LBandWarningAge
        {
            get
            {
                return ParseDouble(realSettings.Read("rtcmWarning", "60"), 60);
            }

            set
            {
                realSettings["rtcmWarning"] = value.ToString();
                realSettings.Save();
            }
        }


        public string UnitID
        {
            get
            {
                return realSettings.Read("unitID", "XXXXX");
            }

            set
            {
                realSettings["unitID"] = value;
                realSettings.Save();
            }
        }

        public string ServiceCode
        {
            get
            {
                return realSettings.Read("serviceCode", "");
            }
            set
            {
                realSettings["serviceCode"] = value;
                realSettings.Save();
            }
        }

        public string ChannelID
        {
            get
            {
                // ChannelID is kept under the key CurrentBeam.
                return realSettings.Read("CurrentBeam", "");
            }

            set
            {
                realSettings["CurrentBeam"] = value;
                realSettings.Save();
            }
        }

        double ParseDouble(string input, double defaultValue)
        {
            double result;
            // TryParse with no culture argument uses the current culture, as the setters' ToString
            // does, so a written value reads back under the same rules; null or bad text returns
            // defaultValue instead of throwing.
            if (double.TryParse(input, out result))
            {
                return result;
            }
            return defaultValue;
        }

        ///<summary>
        ///Save File
        ///</summary>
        public void SaveFile()
        {
            // The setters already save, so this matters only for changes made directly through the
            // AssemblySettings property.
            realSettings.Save();
        }


    }
}
