/*
 * A single device value with units and a supported flag: IDataItem reads, copies and signals
 * changes; IDataItemConfig adds a setter.
 */
using System;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API
{
    public interface IDataItem<T> : IFlattenable
    {
        bool IsSupported { get; }
        T Value { get; }
        T CloneValue();
        event EventHandler ValueChanged;

        String Units { get; }
    }

    public interface IDataItemConfig<T> : IDataItem<T>, IFlattenable
    {
        new T Value { get; set; }
    }
}
