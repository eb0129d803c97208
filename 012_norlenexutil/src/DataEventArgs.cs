/*
 * Event data wrapping one value of type T; the parameterless constructor leaves Data at default(T)
 * until it is set.
 */
using System;

namespace norlenex.Util
{
    public class DataEventArgs<T> : EventArgs
    {
        public DataEventArgs()
            : base()
        {
        }
        public DataEventArgs(T data)
            : this()
        {
            Data = data;
        }

        public T Data { get; set; }
    }

}
