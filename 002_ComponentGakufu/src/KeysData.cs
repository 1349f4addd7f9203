/*
 * Records one key signature, stored as fifths, for each staff in each measure, taken from MusicXML
 * attributes. A staff's key carries forward into later measures that don't set one. Initialize
 * must run over the measures in order before Get is called. Get finds the measure by its position,
 * falls back to the nearest lower staff index that has a key, and returns 0 fifths when no staff
 * does.
 */
using System.Collections.Generic;
using Component_MusicXml;

namespace Component_Gakufu
{
    /// <summary>
    /// Per-measure, per-staff cache of key data.
    /// </summary>
    public class KeysData
    {
        private const int DefaultKeySignature = 0;

        /// <summary>
        /// One StaffKey per measure, appended in the order of the input sequence.
        /// </summary>
        private readonly List<StaffKey> measures = new List<StaffKey>();

        public int Get(int measure, int staff)
        {
            var fifths = measures[measure].Get(staff);

            return fifths ?? DefaultKeySignature;
        }

        public void Initialize(IEnumerable<MeasureData> measuresData)
        {
            StaffKey previous = null;

            foreach (var data in measuresData)
            {
                var staffKey = new StaffKey();

                measures.Add(staffKey);

                foreach (var measureElementData in data.Elements)
                {
                    var attributes = measureElementData.Object as Attributes;

                    if (attributes?.Keys == null)
                    {
                        continue;
                    }

                    foreach (var key in attributes.Keys)
                    {
                        // Key numbers are 1-based and default to 1, so a key with no number lands
                        // on the part's first staff.
                        var staff = data.ScoreData.Staves.GetIndex(measureElementData.Part, (key.Number ?? 1) - 1);

                        // Only the first key seen for a staff within a measure is kept. A key with
                        // no fifths value stores 0.
                        if (!staffKey.ContainsKey(staff))
                        {
                            staffKey[staff] = key.Fifths ?? DefaultKeySignature;
                        }
                    }
                }

                for (var i = 0; i < data.ScoreData.Staves.Count; i++)
                {
                    if (staffKey.ContainsKey(i))
                    {
                        continue;
                    }

                    // Staves without a key in this measure copy the previous measure's value. A
                    // staff that never had a key stays absent, which makes Get search lower staff
                    // indices.
                    if (previous != null && previous.ContainsKey(i))
                    {
                        staffKey[i] = previous[i];
                    }
                }

                previous = staffKey;
            }
        }

        private class StaffKey : Dictionary<int, int>
        {
            /// <summary>
            /// Grabs fifths at the staff index provided, where measures is a per-measure, per-staff list of key signatures.
            /// This method will search previous staff indices if there is required information. Returns null
            /// if no information is cached.
            /// </summary>
            public int? Get(int staff)
            {
                // For example, if only staff 0 has a key, Get(2) checks staff 2, then staff 1,
                // then returns staff 0's fifths.
                while (staff >= 0)
                {
                    int fifths;

                    if (TryGetValue(staff, out fifths))
                    {
                        return fifths;
                    }

                    staff--;
                }

                return null;
            }
        }
    }
}
