using System;
using System.Collections.Generic;
using Component_MusicView.Notation;
using UnityEngine.UI;

namespace Component_MusicView.Viewer
{
    public static class ChordSpaceHelper
    {
        /// <summary>
        /// Room kept between a chord name and the next one.
        /// </summary>
        private const float Spacing = 8f;

        /// <summary>
        /// The x of each chord name of the measure (in the order of its harmonies), at the time the
        /// chord starts. Where a name would reach the next one, or past the measure's end, the
        /// bucket whose time holds the next name is widened (and the measure with it) until the
        /// names fit.
        /// </summary>
        public static float[] Calculate(MusicNotationMeasure measure, Func<float, float> calculatePositionX, ref float width, ref float contentWidth, Text chordPrototype, List<MusicViewMeasureBucket> buckets)
        {
            IList<MusicNotationHarmony> harmonies = measure.Harmonies;
            var positions = new float[harmonies.Count];
            if (harmonies.Count == 0 || buckets.Count == 0)
            {
                return positions;
            }

            var textWidths = new float[harmonies.Count];
            for (int i = 0; i < harmonies.Count; i++)
            {
                textWidths[i] = TextMeasurements.Get(chordPrototype, harmonies[i].Chord, 1f);
            }

            for (int i = 0; i <= harmonies.Count; i++)
            {
                bool isEnd = i == harmonies.Count;
                float displacement = isEnd ? 1f : harmonies[i].Displacement;
                // A few rounds, since widening a bucket also moves the name before it when both
                // fall between the same two anchors.
                for (int round = 0; round < 8 && i > 0; round++)
                {
                    float end = isEnd ? width : calculatePositionX(displacement);
                    float missing = calculatePositionX(harmonies[i - 1].Displacement) + textWidths[i - 1] + Spacing - end;
                    if (missing <= 0.5f)
                    {
                        break;
                    }

                    GetBucketBefore(buckets, displacement).Right += missing;
                    width += missing;
                    contentWidth += missing;
                }
            }

            for (int i = 0; i < harmonies.Count; i++)
            {
                positions[i] = calculatePositionX(harmonies[i].Displacement);
            }

            return positions;
        }

        /// <summary>
        /// The last bucket starting before the displacement (the first one when none does); its
        /// Right room lies between that time and the one before.
        /// </summary>
        private static MusicViewMeasureBucket GetBucketBefore(List<MusicViewMeasureBucket> buckets, float displacement)
        {
            MusicViewMeasureBucket found = buckets[0];
            foreach (MusicViewMeasureBucket bucket in buckets)
            {
                if (bucket.DisplacementStart < displacement)
                {
                    found = bucket;
                }
            }

            return found;
        }
    }
}
