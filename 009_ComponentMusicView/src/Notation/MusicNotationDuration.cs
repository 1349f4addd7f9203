/*
 * Describes a note value as a BaseDuration plus dot, triplet and rest flags, and derives from it
 * the flag count, the sounding length and the table and note-head indices.
 */
using UnityEngine;

namespace Component_MusicView.Notation
{
    public class MusicNotationDuration
    {
        private static float[] durationIndices = new[] { 4.0f, 2, 1, 1 / 2f, 1 / 4f, 1 / 8f };

        public float BaseDuration;

        public int FlagCount => MusicNotationHelper.CalculateFlagCount(BaseDuration);

        /// <summary>
        /// For example, a base of 1 gives 1.5 when dotted, 2/3 as a triplet, and 1.0 with both.
        /// </summary>
        public float  FullDuration    => BaseDuration * (IsDot ? 1.5f : 1) * (IsTriplet ? 1.0f / 1.5f : 1);
        public int    FullNoteIndex   => CalculateDurationIndex(BaseDuration);
        public bool   IsDot;
        public bool   IsRest;
        public bool   IsTriplet;
        /// <summary>
        /// Bases of 4 or more use head 0, bases from 2 up to 4 use head 1, and anything shorter
        /// uses head 2.
        /// </summary>
        public int    NoteHeadIndex   => BaseDuration >= 4 ? 0 : BaseDuration >= 2 ? 1 : 2;

        public void Assign(MusicNotationDuration duration)
        {
            BaseDuration = duration.BaseDuration;
            IsDot = duration.IsDot;
            IsRest = duration.IsRest;
            IsTriplet = duration.IsTriplet;
        }

        public MusicNotationDuration Clone()
        {
            MusicNotationDuration clone = new MusicNotationDuration();
            clone.BaseDuration = BaseDuration;
            clone.IsRest = IsRest;
            clone.IsDot = IsDot;
            clone.IsTriplet = IsTriplet;
            return clone;
        }

        /// <summary>
        /// Returns the nearest table entry, returning early on an approximately exact match; for
        /// example, 0.3 gives index 4. Equal distances keep the earlier entry, so 0.75 gives index
        /// 2.
        /// </summary>
        private int CalculateDurationIndex(float duration)
        {
            int index = -1;
            float minimumDistance = float.PositiveInfinity;
            for (int i = 0; i < durationIndices.Length; i++)
            {
                float distance = Mathf.Abs(duration - durationIndices[i]);
                if (Mathf.Approximately(distance, 0))
                {
                    return i;
                }

                if (distance < minimumDistance)
                {
                    minimumDistance = distance;
                    index = i;
                }
            }

            return index;
        }
    }
}
