/*
 * Returns the largest absolute value in data from offset for count elements, ignoring channels; a
 * count of zero gives 0.
 */
using UnityEngine;

namespace Component_Calrero
{
    public static class FloatAudioDataHelper
    {
        public static float CalculateAbs(float[] data, int offset, int count)
        {
            float max = 0;
            var fromIndex = offset;
            var toIndex = offset + count;

            for (int i = fromIndex; i < toIndex; i++)
            {
                float thisValue = Mathf.Abs(data[i]);
                if (thisValue > max) max = thisValue;
            }

            return max;
        }
    }
}
