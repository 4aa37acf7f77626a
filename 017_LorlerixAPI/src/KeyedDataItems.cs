/*
 * A read-only map of values by key, plus a config form whose indexer can also set.
 */
using System.Collections.Generic;

namespace Lorlerix.API
{
    public interface IKeyedDataItems<KeyType, DataType>
    {
        ICollection<KeyType> Keys { get; }
        DataType this[KeyType key] { get; }
    }

    public interface IKeyedDataItemsConfig<KeyType, DataType> : IKeyedDataItems<KeyType, DataType>
    {
        new DataType this[KeyType key] { get; set; }
    }
}
