/*
 * Describes the message outputs of a device port, such as GGA and RMC. Each message is an
 * IMessageSupport with a name, a supported flag and an enabled flag that raises IsEnabledChanged.
 * IPort reaches them by named property, by position through the indexer and Count, by name through
 * Find, or by enumeration. IPortConfig returns the same messages as IMessageSupportConfig so
 * IsEnabled can be set, and adds the port's output interval.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using IXMETRA;


namespace Lorlerix.API.GNSSDevice
{
    public interface IMessageSupport
    {
        string Name { get; }
        bool IsSupported { get; }
        bool IsEnabled { get; }
        event EventHandler IsEnabledChanged;
    }

    public interface IMessageSupportConfig : IMessageSupport, IFlattenable
    {
        new bool IsEnabled { get; set; }
    }

    public interface IPort : IEnumerable<IMessageSupport>
    {
        string Ident { get; }
        IMessageSupport GGA { get; }
        IMessageSupport GLL { get; }
        IMessageSupport VTG { get; }
        IMessageSupport SVG { get; }
        IMessageSupport GGADP { get;  }
        IMessageSupport GNS { get; }
        IMessageSupport GRS { get; }
        IMessageSupport GSA { get; }
        IMessageSupport GST { get; }
        IMessageSupport GSV { get; }
        IMessageSupport MSS { get; }
        IMessageSupport RMC { get; }
        IMessageSupport ZDA { get; }
        IMessageSupport HDT { get; }
        IMessageSupport HRP { get; }


        int Count { get; }
        IMessageSupport this[int index] { get; }
        IMessageSupport Find(string name);

        event EventHandler Changed;
    }

    /// <summary>
    /// Because this extends IEnumerable of both IMessageSupport and IMessageSupportConfig, a plain
    /// foreach over an IPortConfig variable is ambiguous; enumerate Configs, or cast to one of the
    /// two interfaces, to pick the element type.
    /// </summary>
    public interface IPortConfig : IPort, IEnumerable<IMessageSupport>, IEnumerable<IMessageSupportConfig>
    {
        new IMessageSupportConfig GGA { get; }
        new IMessageSupportConfig GLL { get;  }
        new IMessageSupportConfig VTG { get; }
        new IMessageSupportConfig SVG { get; }
        new IMessageSupportConfig GGADP { get; }
        new IMessageSupportConfig GNS { get; }
        new IMessageSupportConfig GRS { get; }
        new IMessageSupportConfig GSA { get; }
        new IMessageSupportConfig GST { get; }
        new IMessageSupportConfig GSV { get; }
        new IMessageSupportConfig MSS { get; }
        new IMessageSupportConfig RMC { get;  }
        new IMessageSupportConfig ZDA { get; }
        new IMessageSupportConfig HDT { get; }
        new IMessageSupportConfig HRP { get; }

        new IMessageSupportConfig this[int index] { get; }
        IEnumerable<IMessageSupportConfig> Configs { get; }
        new IMessageSupportConfig Find(string name);
        /// <summary>
        /// Output interval of the port's messages, as the receiver names it (e.g. "sec1").
        /// </summary>
        string Interval { get; set; }

    }
}
