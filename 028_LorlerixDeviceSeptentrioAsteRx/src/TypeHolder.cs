/*
 * Wraps a value type so it converts implicitly to and from T, while IsValid compares it with a
 * sentinel shared by every holder of the same T.
 */
using System;

namespace Lorlerix.Device.SeptentrioAsteRx
{
    public struct TypeHolder<T> where T : struct
    {
        /// <summary>
        /// One static per closed T; it holds default(T) until Decoder's static constructor sets it,
        /// so before then a holder of zero reports invalid.
        /// </summary>
        static public T Invalid;

        private T data;

        public TypeHolder(T t)
        {
            data = t;
        }

        public static implicit operator TypeHolder<T>(T t)
        {
            return new TypeHolder<T>(t);

        }

        public static implicit operator T(TypeHolder<T> holder)
        {
            return holder.data;
        }

        public Boolean IsValid
        {
            get { return !data.Equals(TypeHolder<T>.Invalid); }
        }

        public T Value
        {
            get { return data; }
            set { Set(value); }
        }

        public void Reset()
        {
            data = default(T);
        }

        public void Set(T t)
        {
            data = t;
        }

        public override string ToString()
        {
            if (IsValid)
                return data.ToString();
            return "Invalid";
        }
    }

}
