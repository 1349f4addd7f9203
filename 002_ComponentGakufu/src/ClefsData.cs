/*
 * Builds, for each measure and staff, a tick-ordered list of clefs read from MusicXML attributes,
 * and answers which clef applies at a given tick. Initialize must run once over the measures in
 * order before Get is used. It first collects each measure's clefs from its Attributes elements.
 * Then every staff that has no clef at tick 0 takes the previous measure's last clef, and a staff
 * with no clefs at all in the first measure gets the G clef default. Get finds a measure by its
 * position in that same order.
 */
using System.Collections.Generic;
using Component_MusicXml;

namespace Component_Gakufu
{
    public class ClefsData
    {
        /// <summary>
        /// A G clef built with both optional arguments null. It is used for a staff that declares
        /// no clef and has no earlier measure to copy from.
        /// </summary>
        private static readonly Clef DefaultClef = new Clef(ClefSign.G, null, null);

        /// <summary>
        /// One entry per measure, in the order Initialize received them. Get indexes this list
        /// directly by measure number.
        /// </summary>
        private readonly List<MeasureClefs> measuresClefs = new List<MeasureClefs>();

        public Clef Get(int measure, int staff, int tick)
        {
            var mClefs = measuresClefs[measure];

            // Initialize adds an entry for every staff index below Staves.Count, so an empty entry
            // only happens when that count is zero and no clef was read.
            if (mClefs.Count == 0)
            {
                return null;
            }

            // A staff index missing from the measure falls back to staff 0's clefs. For example,
            // asking for staff 3 in a two-staff score uses staff 0.
            var sClefs = mClefs.ContainsKey(staff) ? mClefs[staff] : mClefs[0]; 
            
            // When no entry covers the tick, the staff's first clef is used instead.
            return sClefs.Get(tick) ?? sClefs.First();
        }

        public void Initialize(IEnumerable<MeasureData> measures)
        {
            MeasureClefs previous = null;
            
            MeasureData previousMeasureData = null;

            foreach (var measureData in measures)
            {
                var clefs = new MeasureClefs();

                foreach (var measureElementData in measureData.Elements)
                {
                    var attributes = measureElementData.Object as Attributes;

                    if (attributes?.Clefs == null)
                    {
                        continue;
                    }

                    foreach (var musicXmlClef in attributes.Clefs)
                    {
                        // MusicXML clef numbers are 1-based, and 1 is assumed when the number is
                        // absent. So number 2 becomes staff 1 within the part.
                        var number = (musicXmlClef.Number ?? 1) - 1;
                        var staff = measureData.ScoreData.Staves.GetIndex(measureElementData.Part, number);
                        
                        if (!clefs.ContainsKey(staff))
                        {
                            clefs[staff] = new StaffClefs();
                        }

                        clefs[staff].Add(musicXmlClef, measureElementData.Tick);
                    }
                }

                for (var i = 0; i < measureData.ScoreData.Staves.Count; i++)
                {
                    if (clefs.ContainsKey(i))
                    {
                        // A staff whose first clef change comes after tick 0 gets the previous
                        // measure's last clef at tick 0. In the first measure there is no previous
                        // clef, so nothing is added, and Get then falls back to First().
                        if (clefs[i].Get(0) == null)
                        {
                            var previousClef = previous != null ? previous[i].Last() : null;

                            if (previousClef != null)
                            {
                                clefs[i].Add(previousClef, 0);
                            }
                        }
                    }
                    else
                    {
                        var staffClefs = new StaffClefs();

                        clefs[i] = staffClefs;

                        // set to the previous measure's ending clef, or the default clef if there is no previous
                        if (previousMeasureData != null)
                        {
                            // previous holds an entry for every staff index, so previous[i] is
                            // present here whenever the staff count has not grown.
                            staffClefs.Add(previous[i].Last() ?? DefaultClef, 0);
                        }
                        else
                        {
                            staffClefs.Add(DefaultClef, 0);
                        }
                    }
                }

                // The completed measure becomes the source for the next measure's carried-over
                // clefs.
                measuresClefs.Add(clefs);

                previous = clefs;
                previousMeasureData = measureData;
            }
        }

        /// <summary>
        /// Maps a staff index to that staff's clefs within one measure.
        /// </summary>
        private class MeasureClefs : Dictionary<int, StaffClefs>
        {
        }

        private class StaffClefs : RangeList<Clef, int>
        {
        }
    }
}
