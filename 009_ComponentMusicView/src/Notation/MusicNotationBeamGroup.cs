/*
 * Splits a measure's bucketed chords into beam groups and then lays out stems and beams for each
 * group. CreateBeamGroups cuts the bucket array into half-beat windows and closes a group early
 * after a tied chord or a rest, inserting null placeholders after it. It then merges neighbouring
 * beamable groups in aligned pairs, or in triples for 3/8, 6/8 and similar meters, and removes the
 * placeholders. Initialize links chords with BeamPrevious and BeamNext, chooses one stem
 * direction, and sets a shared beam height, sloped when the notes move steadily one way. It reads
 * line values that MusicNotationChord.InitializeEnharmonics sets.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Component_MusicView.Songs;
using UnityEngine;

namespace Component_MusicView.Notation
{
    public class MusicNotationBeamGroup
    {
        private readonly List<MusicNotationChord> chords = new List<MusicNotationChord>();
        public IList<MusicNotationChord> Chords => chords;

        public bool ShouldHaveBeams
        {
            // True only when every chord is shorter than 0.95 and is not a rest; an empty group
            // also counts as true.
            get { return chords.All(c => c.Duration.BaseDuration < 0.95f && !c.Duration.IsRest); }
        }

        public static List<MusicNotationBeamGroup> CreateBeamGroups(MusicNotationChord[] buckets, long ticksPerBeat,
                                                                    long ticksPerBucket, TimeSignature timeSignature)
        {
            List<MusicNotationBeamGroup> beamGroups = new List<MusicNotationBeamGroup>();

            // Buckets per half beat. For example, 480 ticks per beat and 60 per bucket give 240 /
            // 60 = 4. The ceiling makes any positive half beat at least 1.
            int bucketsPerGroup = Mathf.CeilToInt((ticksPerBeat / 2.0f) / ticksPerBucket);
            if (bucketsPerGroup == 0) // Doesn't even fit one chord
            {
                return beamGroups;
            }

            // Compound eighth-note meter: denominator 8 with a numerator divisible by 3.
            bool denominator8Signature = timeSignature.Denominator == 8 && timeSignature.Numerator % 3 == 0;
            int i = 0;

            while (i < buckets.Length)
            {
                MusicNotationBeamGroup group = new MusicNotationBeamGroup();
                for (int j = 0; j < bucketsPerGroup; j++)
                {
                    int index = j + i;
                    if (index >= buckets.Length)
                    {
                        break;
                    }

                    if (buckets[index] != null)
                    {
                        group.Add(buckets[index]);

                        // A chord tied forward ends its group. The null placeholders (two in
                        // compound meter) sit between it and the next group, so the position-based
                        // merge below can never join them.
                        if (buckets[index].TieNext != null)
                        {
                            beamGroups.Add(group);
                            beamGroups.Add(null);
                            if (denominator8Signature)
                            {
                                beamGroups.Add(null);
                            }

                            group = new MusicNotationBeamGroup();
                        }

                        // A rest also ends its group, with the same placeholders after it.
                        if (buckets[index].Duration.IsRest)
                        {
                            beamGroups.Add(group);
                            beamGroups.Add(null);
                            if (denominator8Signature)
                            {
                                beamGroups.Add(null);
                            }

                            group = new MusicNotationBeamGroup();
                        }
                    }
                }

                // The window's group is added even when empty; empty groups are turned into nulls
                // just below.
                beamGroups.Add(group);
                i += bucketsPerGroup;
            }

            // Empty groups become null so they block merges the same way placeholders do.
            for (int j = 0; j < beamGroups.Count; j++)
            {
                MusicNotationBeamGroup beamGroup = beamGroups[j];
                if (beamGroup != null && beamGroup.Chords.Count == 0)
                {
                    beamGroups[j] = null;
                }
            }

            if (timeSignature.Denominator == 8 && timeSignature.Numerator % 3 == 0)
            {
                int totalBeamGroups = beamGroups.Count;
                // Merges only aligned triples whose three slots are all beamable; one or two
                // leftover slots at the end stay unmerged.
                for (int j = 0; j < totalBeamGroups && j + 2 < totalBeamGroups; j += 3)
                {
                    MusicNotationBeamGroup beamGroup = beamGroups[j];
                    MusicNotationBeamGroup beamGroup2 = beamGroups[j + 1];
                    MusicNotationBeamGroup beamGroup3 = beamGroups[j + 2];
                    if (beamGroup != null && beamGroup2 != null && beamGroup3 != null &&
                        beamGroup.ShouldHaveBeams && beamGroup2.ShouldHaveBeams && beamGroup3.ShouldHaveBeams)
                    {
                        beamGroup.Merge(beamGroup2);
                        beamGroup.Merge(beamGroup3);
                        beamGroups[j + 1] = null;
                        beamGroups[j + 2] = null;
                    }
                }
            }
            else
            {
                int totalBeamGroups = beamGroups.Count;
                for (int j = 0; j < totalBeamGroups && j + 1 < totalBeamGroups; j += 2)
                {
                    MusicNotationBeamGroup beamGroup = beamGroups[j];
                    MusicNotationBeamGroup beamGroup2 = beamGroups[j + 1];
                    if (beamGroup != null && beamGroup2 != null && beamGroup.ShouldHaveBeams &&
                        beamGroup2.ShouldHaveBeams)
                    {
                        beamGroup.Merge(beamGroup2);
                        beamGroups[j + 1] = null;
                    }
                }
            }

            // Drops placeholders, empty groups and the slots absorbed by merges.
            beamGroups.RemoveAll(c => c == null);
            return beamGroups;
        }

        public void Add(MusicNotationChord musicNotationChord)
        {
            chords.Add(musicNotationChord);
        }

        /// <summary>
        /// A public GetEnumerator lets foreach walk the chords even though the class implements no
        /// interface.
        /// </summary>
        public IEnumerator<MusicNotationChord> GetEnumerator()
        {
            return chords.GetEnumerator();
        }

        public void Initialize()
        {
            if (chords.Count == 0)
            {
                return;
            }

            // A group that starts with a rest gets no stems or beams at all.
            if (chords.Count >= 1 && chords[0].Duration.IsRest)
            {
                return;
            }

            // Without beams, each chord takes its own stem direction from its furthest line.
            if (!ShouldHaveBeams)
            {
                foreach (MusicNotationChord musicNotationChord in chords)
                {
                    musicNotationChord.InitializeStem(
                        MusicNotationHelper.CalculateBeamDirection(musicNotationChord.LineFurthestFromCenter));
                    musicNotationChord.DisplaceNotesInChordToAvoidOverlap();
                }

                return;
            }

            for (int i = 0; i < chords.Count; i++)
            {
                // A tie boundary breaks the beam link on that side.
                if (i != 0 && chords[i].TiePrevious == null)
                {
                    chords[i].BeamPrevious = chords[i - 1];
                }

                if (i != chords.Count - 1 && chords[i].TieNext == null)
                {
                    chords[i].BeamNext = chords[i + 1];
                }
            }

            // One chord uses its own preferred direction. With two, the chord further from the
            // centre decides. With more, a majority vote decides, and a tie goes to the line
            // furthest from 2; for example, preferences up, up, down give 1.
            int beamDirection = 1;
            if (chords.Count == 1)
            {
                beamDirection = MusicNotationHelper.CalculateBeamDirection(chords[0].LineFurthestFromCenter);
            }
            else if (chords.Count == 2)
            {
                float a = chords[0].LineFurthestFromCenter;
                float b = chords[1].LineFurthestFromCenter;
                beamDirection = MusicNotationHelper.CalculateBeamDirection(
                    MusicNotationHelper.IsFurtherFromCenterThan(a, b) ? a : b);
            }
            else
            {
                int totalUp = 0;
                int totalDown = 0;
                float furthestLine = 2;
                float furthestLineDistance = 0;
                foreach (MusicNotationChord chord in chords)
                {
                    float line = chord.LineFurthestFromCenter;
                    float distance = Mathf.Abs(line - 2);
                    int direction = MusicNotationHelper.CalculateBeamDirection(line);
                    if (distance > furthestLineDistance)
                    {
                        furthestLine = line;
                        furthestLineDistance = distance;
                    }

                    // Results of 0 or more count as up votes.
                    if (direction >= 0)
                    {
                        totalUp++;
                    }
                    else
                    {
                        totalDown++;
                    }
                }

                if (totalUp > totalDown)
                {
                    beamDirection = 1;
                }
                else if (totalUp < totalDown)
                {
                    beamDirection = -1;
                }
                else
                {
                    beamDirection = MusicNotationHelper.CalculateBeamDirection(furthestLine);
                }
            }

            // All chords share the chosen direction before their notes are displaced.
            foreach (MusicNotationChord chord in chords)
            {
                chord.InitializeStem(beamDirection);
                chord.DisplaceNotesInChordToAvoidOverlap();
            }

            if (chords.Count >= 2)
            {
                int[] deltas = new int[chords.Count - 1];
                // Multiplying by the stem direction makes larger always mean further along the
                // stem. furthestBeam is therefore the stem end reaching furthest, closestBeam the
                // one reaching least, and beamSpread the gap between them.
                int mostExtensiveBeamDir = chords[0].StemDirection;
                float furthestBeam = chords[0].StemEnd * mostExtensiveBeamDir;
                int flags = chords[0].Duration.FlagCount;
                float closestBeam = chords[0].StemEnd * mostExtensiveBeamDir;
                for (int i = 1; i < chords.Count; i++)
                {
                    float beam = chords[i].StemEnd * mostExtensiveBeamDir;
                    float line = chords[i].LineFurthestFromCenter;
                    float lastLooopLine = chords[i - 1].LineFurthestFromCenter;
                    int flagCount = chords[i].Duration.FlagCount;
                    if (beam > furthestBeam)
                    {
                        furthestBeam = beam;
                    }

                    if (beam < closestBeam)
                    {
                        closestBeam = beam;
                    }

                    if (flagCount > flags)
                    {
                        flags = flagCount;
                    }

                    // Each delta is +1 when a chord's line is above the previous chord's, -1 when
                    // below, and 0 when level.
                    deltas[i - 1] = Mathf.Approximately(line, lastLooopLine) ? 0 :
                                    line > lastLooopLine ? 1 :
                                                           -1;
                }

                float beamSpread = Mathf.Abs(furthestBeam - closestBeam);
                // Converts back into staff line values.
                furthestBeam *= mostExtensiveBeamDir;
                // With three or more flags, an end between -2 and 6 is snapped to a whole line
                // toward the notes and then pulled a further 0.25 toward them. For example, an up
                // stem at 4.6 becomes 4, then 3.75. Outside that range the end is pulled 0.5 when
                // it is on a whole line and 0.75 otherwise.
                if (flags >= 3)
                {
                    float spacing = 0.5f;
                    if (furthestBeam > -2 && furthestBeam < 6)
                    {
                        furthestBeam = mostExtensiveBeamDir == 1 ?
                                           Mathf.FloorToInt(furthestBeam) :
                                           Mathf.CeilToInt(furthestBeam);
                        furthestBeam -= spacing / 2 * mostExtensiveBeamDir;
                    }
                    else
                    {
                        bool isOnLine = Mathf.Approximately(furthestBeam - Mathf.FloorToInt(furthestBeam), 0);
                        furthestBeam -= (isOnLine ? spacing / 2 : spacing) * mostExtensiveBeamDir;
                        furthestBeam -= spacing / 2 * mostExtensiveBeamDir;
                    }
                }
                else
                {
                    // Fewer flags: pulled toward the notes by 0.25 from a whole line and by 0.5
                    // otherwise; for example, an up stem at 7.0 gives 6.75 and at 7.3 gives 6.8.
                    bool isOnLine = Mathf.Approximately(furthestBeam - Mathf.FloorToInt(furthestBeam), 0);
                    furthestBeam -= (isOnLine ? 0.25f : 0.5f) * mostExtensiveBeamDir;
                }

                // The beam slopes only when every step moves the same nonzero way; any repeat or
                // change of direction gives a flat beam.
                if (deltas.Distinct().Count() == 1 && deltas[0] != 0)
                {
                    int delta = deltas[0];
                    float beamStart = furthestBeam;
                    float beamEnd = furthestBeam;
                    float distance = beamSpread;
                    float factor = 1f;
                    // Wider stem spreads give steeper slopes; for example, a spread of 1.0 gives a
                    // factor of 0.75.
                    if (distance <= 0.6f)
                    {
                        factor = 0.5f;
                    }
                    else if (distance <= 1.1f)
                    {
                        factor = 0.75f;
                    }
                    else if (distance <= 1.6f)
                    {
                        factor = 1f;
                    }
                    else if (distance <= 3.1f)
                    {
                        factor = 1.25f;
                    }
                    else
                    {
                        factor = 1.5f;
                    }

                    // Rising notes lower the beam start for up stems and raise the beam end for
                    // down stems, so the beam rises either way while the other end stays at
                    // furthestBeam. Falling notes mirror this.
                    if (delta == 1)
                    {
                        if (beamDirection == 1)
                        {
                            beamStart -= factor;
                        }
                        else
                        {
                            beamEnd += factor;
                        }
                    }
                    else
                    {
                        if (beamDirection == 1)
                        {
                            beamEnd -= factor;
                        }
                        else
                        {
                            beamStart += factor;
                        }
                    }

                    // Each stem ends on the beam at its relative position between the first and
                    // last chord. For example, displacements 0, 0.125 and 0.25 give t = 0, 0.5 and
                    // 1, so a beam from 5 to 6 ends the stems at 5, 5.5 and 6.
                    float beamStartDisplacement = chords[0].Displacement;
                    float beamEndDisplacement = chords[chords.Count - 1].Displacement;
                    for (int i = 0; i < chords.Count; i++)
                    {
                        float beamDisplacement = (chords[i].Displacement - beamStartDisplacement)
                                               / (beamEndDisplacement - beamStartDisplacement);
                        chords[i].BeamStart = beamStart;
                        chords[i].BeamEnd = beamEnd;
                        chords[i].StemEnd = Mathf.Lerp(beamStart, beamEnd, beamDisplacement);
                    }
                }
                else
                {
                    // Flat beam: every stem ends at the same height.
                    foreach (MusicNotationChord chord in chords)
                    {
                        chord.BeamStart = furthestBeam;
                        chord.BeamEnd = furthestBeam;
                        chord.StemEnd = furthestBeam;
                    }
                }
            }
        }

        /// <summary>
        /// Appends the other group's chords; the other group keeps its own list.
        /// </summary>
        public void Merge(MusicNotationBeamGroup other)
        {
            chords.AddRange(other.chords);
        }
    }
}
