namespace Component_MusicView
{
    /// <summary>
    /// The last few playback positions, one per audio buffer handed to the output. Get gives the
    /// oldest one, the position that is being heard while the newer buffers are still queued.
    /// </summary>
    public class LatencyHelper
    {
        private readonly float[] values;
        private int newest;

        public LatencyHelper(int size)
        {
            values = new float[size < 1 ? 1 : size];
        }

        /// <summary>
        /// Pushes the newest position, dropping the oldest.
        /// </summary>
        public void Add(float value)
        {
            newest = (newest + 1) % values.Length;
            values[newest] = value;
        }

        /// <summary>
        /// The position of the oldest buffer still held.
        /// </summary>
        public float Get()
        {
            return values[(newest + 1) % values.Length];
        }

        public float Latest()
        {
            return values[newest];
        }

        /// <summary>
        /// Fills every slot, so the delayed position jumps there at once (after a seek or a stop).
        /// </summary>
        public void Set(float value)
        {
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = value;
            }
        }
    }
}
