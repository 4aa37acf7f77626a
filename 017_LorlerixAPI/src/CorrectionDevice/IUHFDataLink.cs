/*
 * Describes a UHF radio data link. Each setting has a getter and a change event, and protocol,
 * modulation and error correction also list the values the device supports. IUHFDataLinkConfig
 * adds setters for protocol, squelch, modulation, error correction and link name; channel spacing
 * stays read-only.
 */
using System;
using System.Collections.Generic;

namespace Lorlerix.API.CorrectionDevice
{
    public interface IUHFDataLink
    {
        String Protocol { get;  }
        event DataUpdateHandler ProtocolChanged;
        ICollection<String> SupportedProtocols { get; }

        //Low, Medium, High
        SquelchLevel Squelch { get; }
        event DataUpdateHandler SquelchChanged;

        //FSK, PSK
        String Modulation { get; }
        event DataUpdateHandler ModulationChanged;
        ICollection<String> SupportedModulations { get; }

        // FEC, NFEC
        String ErrorCorrection { get; }
        event DataUpdateHandler ErrorCorrectionChanged;
        ICollection <String> SupportedErrorCorrections { get; }

        double ChannelSpacing { get;  }
        event DataUpdateHandler ChannelSpacingChanged;

        String LinkName { get;  }
        event DataUpdateHandler LinkNameChanged;
      
    }

    public interface IUHFDataLinkConfig : IUHFDataLink

    {
        new String Protocol { get; set; }
        new SquelchLevel Squelch { get; set;}
        new String Modulation { get; set; }
        new String ErrorCorrection { get; set; }
        new String LinkName { get; set; }
        
    }

    /// <summary>
    /// Declared order gives High the value 0 and Off the value 3, so stored numbers map in that
    /// order.
    /// </summary>
    public enum SquelchLevel { High, Medium, Low, Off } 

}
