/*
 * A device's ports, reached by index below Length, by name through Find or by enumeration, with
 * one marked Current; IPortsConfig returns ports as IPortConfig and lets Current be set.
 */
using System;
using System.Collections.Generic;


namespace Lorlerix.API.GNSSDevice
{
    public interface IPorts : IEnumerable<IPort>
    {
        int Length { get; }
        IPort this[int index] { get; }
        IPort Find(string name);

        IPort Current { get;  }
        event EventHandler CurrentChanged;
    }

    public interface IPortsConfig : IPorts, IEnumerable<IPort>, IEnumerable<IPortConfig>
    {
        
        new int Length { get; }
        new IPortConfig this[int index] { get; }
        new IPortConfig Find(string name);
        new IPort Current { get; set; }
        IEnumerable<IPortConfig> Configs { get; }
     

    }
    
}
