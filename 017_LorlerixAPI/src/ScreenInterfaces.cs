/*
 * Callback types for change notices: no data, a GPS info value, an index or a typed key.
 */
using IXMETRA;

namespace Lorlerix.API
{
    public delegate void DataUpdateHandler();
    public delegate void GPSInfoHandler(GPSInfo info);
    public delegate void IndexedDataUpdateHandler(int index);
    public delegate void KeyedDataUpdateHandler<KeyType>(KeyType key);
}
