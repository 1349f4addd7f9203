/*
 * Pairs a payload with an inclusive span of long values, so Min 10 and Max 20 contain both 10 and
 * 20.
 */
using System;

namespace Component_MusicView.Songs
{
    public class LongRange<T>
    {
        public T Data;
        public long Min;
        /// <summary>
        /// The -1 default is overwritten by the only constructor.
        /// </summary>
        public long Max = -1;

        public LongRange(T data, long min, long max)
        {
            Data = data;
            Min = min;
            Max = max;
        }

        public bool Contains(long value)
        {
            return Min <= value && Max >= value;
        }

        public override string ToString()
        {
            return String.Format("Data: {0}, Min: {1}, Max: {2}", Data, Min, Max);
        }
    }
}
