/*
 * Places a chord's accidentals in side-by-side columns so that symbols whose vertical extents
 * overlap never share a column. Each accidental then gets an X offset equal to the summed widths
 * of the columns before its own. Callers Add every accidental first and then call Initialize once.
 * Column, OffsetX, column widths and TotalOffset are only filled in by that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Component_MusicView.Notation
{
    public class MusicNotationAccidentalGroup
    {
        /// <summary>
        /// Per-kind vertical reach above and below the accidental's line, and its width; all three
        /// are indexed by the accidental value plus 2, so values run from -2 to 2.
        /// </summary>
        private static readonly float[] AccidentalSpacesAbove = { 1.7f, 1.7f, 1.7f, 1.7f, 1.1f };
        private static readonly float[] AccidentalSpacesBelow = { 0.7f, 0.7f, 1.7f, 1.7f, 1.1f };
        private static readonly float[] AccidentalWidths      = { 1.4f, 0.8f, 0.75f, 1f, 1f };

        private readonly List<MusicNotationAccidental>                     accidentals = new List<MusicNotationAccidental>();
        private readonly List<MusicNotationAccidentalGroupColumn>          columns     = new List<MusicNotationAccidentalGroupColumn>();
        private          float                                             totalOffset = 0;
        public           IEnumerable<MusicNotationAccidental>              Accidentals      => accidentals;
        public           int                                               AccidentalsCount => accidentals.Count;
        public           int                                               ColumnCount      => columns.Count;
        public           float                                             TotalOffset      => totalOffset;

        public void Add(int accidental, float line)
        {
            accidentals.Add(new MusicNotationAccidental
                            {
                                Accidental = accidental, Line = line
                            });
        }

        public float GetColumnWidth(int index)
        {
            return columns[index].Width;
        }

        public void Initialize()
        {
            // After sorting, index 0 is the lowest accidental and the last index is the highest.
            accidentals.Sort((a, b) => a.Line.CompareTo(b.Line));
            int totalAccidentals = accidentals.Count;
            if (totalAccidentals == 0)
            {
                return;
            }

            if (totalAccidentals == 1)
            {
                PlaceAccidentalInColumn(accidentals[0], 0);
            }
            else
            {
                // The highest accidental takes column 0. The lowest joins it there if the two
                // clear each other; otherwise it goes to column 1.
                PlaceAccidentalInColumn(accidentals[totalAccidentals - 1], 0);
                PlaceAccidentalInColumn(accidentals[0],
                    AccidentalsFitWithoutIntersecting(accidentals[0], accidentals[totalAccidentals - 1]) ? 0 : 1);

                // The rest are placed from the second highest downward, each one column past the
                // highest column of any accidental it overlaps. Accidentals not yet placed still
                // report Column 0, so overlapping one of them also pushes to at least column 1.
                for (int i = totalAccidentals - 2; i >= 1; i--)
                {
                    int columnIndex = 0;
                    for (int j = 0; j < totalAccidentals; j++)
                    {
                        if (j != i && !AccidentalsFitWithoutIntersecting(accidentals[i], accidentals[j]))
                        {
                            columnIndex = Mathf.Max(columnIndex, accidentals[j].Column + 1);
                        }
                    }

                    PlaceAccidentalInColumn(accidentals[i], columnIndex);
                }
            }

            // Example: column widths 1.4 and 0.8 give offsets 0 and 1.4, and TotalOffset becomes
            // 2.2.
            float totalColumnSpacing = 0;
            foreach (MusicNotationAccidentalGroupColumn column in columns)
            {
                foreach (MusicNotationAccidental musicNotationAccidental in column.Accidentals)
                {
                    musicNotationAccidental.OffsetX = totalColumnSpacing;
                }

                totalColumnSpacing += column.Width;
            }

            totalOffset = totalColumnSpacing;
        }

        private static bool AccidentalsFitWithoutIntersecting(MusicNotationAccidental a, MusicNotationAccidental b)
        {
            float aTop = a.Line + AccidentalSpacesAbove[a.Accidental + 2];
            float aBottom = a.Line - AccidentalSpacesBelow[a.Accidental + 2];
            float bTop = b.Line + AccidentalSpacesAbove[b.Accidental + 2];
            float bBottom = b.Line - AccidentalSpacesBelow[b.Accidental + 2];
            return aTop < bBottom || bTop < aBottom;
        }

        private void CreateMissingColumns(int columnIndex)
        {
            int columnsToAdd = columnIndex + 1 - columns.Count;
            if (columnsToAdd > 0)
            {
                for (int i = 0; i < columnsToAdd; i++)
                {
                    columns.Add(new MusicNotationAccidentalGroupColumn());
                }
            }
        }

        /// <summary>
        /// A column's width becomes the widest accidental placed in it.
        /// </summary>
        private void PlaceAccidentalInColumn(MusicNotationAccidental accidental, int columnIndex)
        {
            CreateMissingColumns(columnIndex);
            accidental.Column = columnIndex;
            MusicNotationAccidentalGroupColumn column = columns[columnIndex];
            column.Accidentals.Add(accidental);
            float accidentalWidth = AccidentalWidths[accidental.Accidental + 2];
            if (accidentalWidth > column.Width)
            {
                column.Width = accidentalWidth;
            }
        }

        private class MusicNotationAccidentalGroupColumn
        {
            public List<MusicNotationAccidental> Accidentals = new List<MusicNotationAccidental>();
            public float                         Width;
        }
    }
}
