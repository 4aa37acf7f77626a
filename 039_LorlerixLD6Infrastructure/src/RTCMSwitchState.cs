/*
 * Stores the selected RTCM source type as XML at a fixed path. loadSettings first writes the
 * in-memory value, LORLERIX by default, when the file is missing. It then reads the file back into
 * the field that extRtcmSource returns. saveSettings writes only the file and leaves the field
 * unchanged, so a later loadSettings is needed to see the new value.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using System.IO;
using System.Windows;

//this class designed to hold settings for state used to switch RTCM sources
namespace Lorlerix.LD6.Infrastructure
{

    public static class RTCMSwitchState
    {
        //static members
        static private eRTCMType _extRtcmSource = eRTCMType.LORLERIX;
        static private Dictionary<int, bool> savedExternalRTCMSettings = new Dictionary<int, bool>();

        //static file writing path
        static private string filePath = @"c:\Lorlerix\mmi\RTCMSwitchSettings.xml";

        static public void loadSettings()
        {
            if(!File.Exists(filePath))
                saveSettings(_extRtcmSource);
            
            XmlSerializer s = new XmlSerializer(typeof(eRTCMType));
            TextReader r = new StreamReader(filePath);
            _extRtcmSource = (eRTCMType)s.Deserialize(r);
            r.Close();
        }

        static public void saveSettings(eRTCMType xRtcmSrc)
        {
            XmlSerializer s = new XmlSerializer(typeof(eRTCMType));
            // StreamWriter creates the file or overwrites an existing one.
            TextWriter w = new StreamWriter(filePath);
            s.Serialize(w, xRtcmSrc);
            w.Close();
        }

        static public eRTCMType extRtcmSource
        {
            get
            {
                return _extRtcmSource;
            }
        }
    }
}
