namespace Lorlerix.Utils
{
    /// <summary>
    /// A key with its value, as a class so that lists can hold "no selection" as null.
    /// </summary>
    public class KVPair<K, V>
    {
        public KVPair()
        {
        }

        public KVPair(K key, V value)
        {
            Key = key;
            Value = value;
        }

        public K Key { get; set; }
        public V Value { get; set; }

        public override string ToString()
        {
            return Key == null ? "" : Key.ToString();
        }
    }
}
