/*
 * Collects MusicXML tuplets from notes and draws a number, and optionally a bracket, over or under
 * each group. Add is called per note in score order; tuplet start and stop notations open and
 * close groups by key, and notes without a tuplet notation join the most recently opened group.
 * After layout, Adjust respaces the columns inside each finished group and Render draws one
 * bracket view per group on the first note's measure canvas. Clear resets all three collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Component_MusicXml;
using Component_Vector;
using UnityEngine;

namespace Component_Gakufu
{
	public class TupletsRenderer
	{
		/// <summary>
		/// Stack of open groups; unmarked notes join the last one, and each stop removes the last
		/// one.
		/// </summary>
		private readonly List<TupletData> openTuplets = new List<TupletData>();
		private readonly Dictionary<string, TupletData> registry = new Dictionary<string, TupletData>();
		private readonly List<TupletData> tuplets = new List<TupletData>();

		public void Add(Note note, NoteheadView notehead)
		{
			// Only the first note of a chord is considered, so a chord counts once.
			if (note.Chord)
			{
				return;
			}

			if (note.TimeModification == null)
			{
				return;
			}

			// A note with no notations list returns here and so does not reach the open-group step
			// below.
			if (note.Notations == null)
			{
				return;
			}

			var found = false;
			foreach (var notation in note.Notations)
			{
				if (notation.Values == null)
				{
					continue;
				}

				foreach (var notationValue in notation.Values)
				{
					if (!(notationValue is Tuplet tuplet))
					{
						continue;
					}

					var key = CalculateKey(notehead.StaffIndex, tuplet);
					Add(key, notehead, note.TimeModification, tuplet);
					found = true;
				}
			}

			// Notes carrying a tuplet notation are handled by the keyed Add and are not also added
			// to an open group here.
			if (found)
			{
				return;
			}

			if (this.openTuplets.Count > 0)
			{
				this.openTuplets.Last().Add(notehead);
			}
		}

		public void Adjust(MusicFont font)
		{
			// Stretch tuplet columns to match a straight line
			foreach (var tuplet in this.tuplets)
			{
				int columnCount =tuplet.Columns.Count;
				// Groups with one or two columns have no interior columns and are left as they
				// are.
				if (columnCount > 2)
				{
					var startColumn = tuplet.Columns[0];
					var endColumn = tuplet.Columns[columnCount - 1];
					var startX =startColumn.Position.x;
					var endX = endColumn.Position.x;
					int startTick = startColumn.Tick;
					int endTick = endColumn.Tick;
					for (var i = 1; i < columnCount - 1; i++)
					{
						var column = tuplet.Columns[i];
						// Interior columns are spread by tick between the first and last; for
						// example start x 100 at tick 0, end x 300 at tick 960, and a column at
						// tick 480 gives t = 0.5 and x = 200.
						var t = (float) (column.Tick - startTick) / (endTick - startTick);
						column.Position.x = Mathf.Lerp(startX, endX, t);
					}

					// Hack: Prevent notes from overlapping
					var padding = font.SpaceHeight * 0.5f;
					for (var i = 1; i < columnCount - 1; i++)
					{
						var column = tuplet.Columns[i];
						var nextColumn = tuplet.Columns[i + 1];
						if (column.MeasureView != nextColumn.MeasureView)
						{
							continue;
						}

						// For example a column whose right edge is 150, a next column whose left
						// edge is 145, and padding 5 give an overlap of 10, so the next column and
						// those after it move forward by 10.
						var overlap = column.Right - nextColumn.Left + padding;
						if (overlap > 0)
						{
							column.MeasureView.MoveColumnsForward(nextColumn, overlap);
						}
					}
				}
			}
		}

		public void Clear()
		{
			this.registry.Clear();
			this.tuplets.Clear();
			this.openTuplets.Clear();
		}

		public void Render(MusicFont font)
		{
			// Render the tuplets
			foreach (var tupletData in this.tuplets)
			{
				// Without an explicit bracket setting, a bracket is shown if any note in the group
				// has Beamed equal to false.
				var showBracket = tupletData.ShowBracket ?? tupletData.Notes.Any(n => n.Beamed == false);
				var start = Vector2.zero;
				var end = Vector2.zero;
				CalculateHorizontal(tupletData.Notes, showBracket, out start.x, out end.x);

				CalculateVertical(font, tupletData.Notes, tupletData.Direction, showBracket, out start.y, out end.y);

				var view = new TupletBracketView(font, start, end, tupletData.Text, tupletData.Direction, showBracket, tupletData.Notes[0].ScaleModifier);
				// The view is added only to the first note's measure, even when the group's notes
				// are in more than one measure.
				tupletData.Notes[0].MeasureView.VectorCanvas.Add(view);
			}
		}

		private static void CalculateHorizontal(IList<NoteView> notes, bool hasBracket, out float startX, out float endX)
		{
			var startNote = notes[0];
			var endNote = notes[notes.Count - 1];

			if (hasBracket)
			{
				// With a bracket the ends sit 12 outside the outermost noteheads; without one they
				// follow the stem ends or notehead sides.
				startX = GetNoteSide(startNote, Side.Left) - 12;
				endX = GetNoteSide(endNote, Side.Right) + 12;
			}
			else
			{
				startX = GetStemOrNoteSide(startNote, Side.Left);
				endX = GetStemOrNoteSide(endNote, Side.Right);
			}
		}

		private static string CalculateKey(int staffIndex, Tuplet tuplet)
		{
			// Unnumbered tuplets use number 1, so the key is just staff and number.
			var number = tuplet.Number.HasValue ? tuplet.Number.GetValueOrDefault() : 1;
			return $"{staffIndex}_{number}";
		}

		private static void CalculateVertical(MusicFont font, IList<NoteView> notes, int direction, bool hasBracket, out float startY, out float endY)
		{
			var startNote = notes[0];
			var endNote = notes[notes.Count - 1];
			var staff = startNote.Staff;

			if (hasBracket)
			{
				var bracketPadding = font.SpaceHeight * 1.5f;
				// The bracket must stay at least 1.5 spaces outside the staff and 1 space past the
				// highest or lowest note or stem.
				var staffTop = staff.Top - bracketPadding;
				var staffBottom = staff.Bottom + bracketPadding;

				GetNoteTopBottom(notes, out var noteTop, out var noteBottom);
				var notePadding = font.SpaceHeight * 1f;
				noteTop -= notePadding;
				noteBottom += notePadding;

				var top = Mathf.Min(staffTop, noteTop);
				var bottom = Mathf.Max(staffBottom, noteBottom);

				// The midpoint always lies strictly inside the range, so InverseClamp moves it to
				// the top edge for direction 1 and to the bottom edge for direction -1; start and
				// end share that y, giving a level bracket.
				startY = (top + bottom) / 2f;
				InverseClamp(ref startY, top, bottom, -direction);

				endY = startY;
			}
			else
			{
				// Without a bracket the number sits 1.125 spaces beyond the stem end, on the side
				// given by -direction.
				var padding = font.SpaceHeight * 1.125f * -direction;

				startY = startNote.Stem != null
						? startNote.Stem.End.y + padding
						: startNote.GlobalPosition.y;

				endY = endNote.Stem != null
						? endNote.Stem.End.y + padding
						: endNote.GlobalPosition.y;

				// An end that lands inside the staff is pushed out to the staff's top or bottom
				// edge.
				InverseClamp(ref startY, staff.Top, staff.Bottom, -direction);
				InverseClamp(ref endY, staff.Top, staff.Bottom, -direction);
			}
		}

		private static float GetNoteSide(NoteView note, Side side)
		{
			if (side == Side.Left)
			{
				// With no noteheads min stays float.MaxValue, and the max branch likewise stays
				// float.MinValue.
				var min = float.MaxValue;
				foreach (var noteHead in note.Noteheads)
				{
					if (noteHead.Left < min)
					{
						min = noteHead.Left;
					}
				}

				return note.Position.x + note.Column.Position.x + min;
			}
			else
			{
				var max = float.MinValue;
				foreach (var noteHead in note.Noteheads)
				{
					if (noteHead.Right > max)
					{
						max = noteHead.Right;
					}
				}

				return note.Position.x + note.Column.Position.x + max;
			}
		}

		/// <summary>
		/// Stems count with both ends and stemless notes with the first notehead's y; with no notes
		/// top stays positive infinity and bottom negative infinity.
		/// </summary>
		private static void GetNoteTopBottom(IEnumerable<NoteView> notes, out float top, out float bottom)
		{
			top = float.PositiveInfinity;
			bottom = float.NegativeInfinity;
			foreach (var note in notes)
			{
				float startY, endY;
				if (note.Stem != null)
				{
					startY = note.Stem.Start.y;
					endY = note.Stem.End.y;
				}
				else
				{
					// Does not include stem length
					startY = note.Position.y + note.Column.Position.y + note.Noteheads[0].Position.y;
					endY = startY;
				}

				if (startY > bottom)
				{
					bottom = startY;
				}

				if (endY > bottom)
				{
					bottom = endY;
				}

				if (startY < top)
				{
					top = startY;
				}

				if (endY < top)
				{
					top = endY;
				}
			}
		}

		private static float GetStemOrNoteSide(NoteView note, Side side)
		{
			return note.Stem != null
					? note.Stem.End.x + note.Position.x + note.Column.Position.x
					: GetNoteSide(note, side);
		}

		/// <summary>
		/// Moves a value that lies strictly between min and max out to one edge: priority -1 gives
		/// min, 1 gives max, anything else the nearer half; for example min 0, max 40, value 25 and
		/// priority 0 give mid 20 and so value 40.
		/// </summary>
		private static void InverseClamp(ref float value, float min, float max, int priority)
		{
			// Ignore either endpoint
			if (value <= min || value >= max)
			{
				return;
			}

			if (priority == -1)
			{
				value = min;
			}
			else if (priority == 1)
			{
				value = max;
			}
			else
			{
				var mid = (min + max) / 2f;

				// Hack: snap on the space above and below
				if (value <= mid)
				{
					value = min;
				}
				else
				{
					value = max;
				}
			}
		}

		private void Add(string key, NoteheadView noteHead, TimeModification timeModification, Tuplet tuplet)
		{
			// The key is read before a start overwrites it, so the stop branch only acts if a
			// start with the same staff and number came earlier.
			var containsKey = this.registry.ContainsKey(key);

			if (tuplet.Type == StartStop.Start)
			{
                var tupletData = new TupletData();
                this.openTuplets.Add(tupletData);

                tupletData.Add(noteHead);
				// The number shown is the actual-notes count of the time modification, taken from
				// the start note.
				tupletData.Text = timeModification.ActualNotes.ToString();
				tupletData.ShowBracket = tuplet.Bracket.HasValue
						? (bool?)(tuplet.Bracket == YesNo.Yes)
						: null;
				// Above gives 1; below or no placement gives -1.
				tupletData.Direction = tuplet.Placement == AboveBelow.Above
						? 1
						: -1;
				this.registry[key] = tupletData;
			}
            else if (tuplet.Type == StartStop.Stop)
			{
				if (containsKey)
				{
					if (this.openTuplets.Count > 0)
					{
						// A stop removes the most recently opened group from the stack, whichever
						// key it belongs to.
						this.openTuplets.RemoveAt(this.openTuplets.Count - 1);
					}
                    var data = this.registry[key];
					data.Add(noteHead);
					this.tuplets.Add(data);
					this.registry.Remove(key);
				}
			}
		}

		private enum Side
		{
			Left,
			Right,
		}

		/// <summary>
		/// Draws the number centred between start and end and, when shown, a bracket split around
		/// it with hooks at both ends.
		/// </summary>
		private class TupletBracketView : VectorGroup
		{
			public TupletBracketView(MusicFont render, Vector2 start, Vector2 end, string text, int direction, bool showBracket, float scale)
			{
				var vectorRenderer = render;

				// ReSharper disable once LocalVariableHidesMember
				var font = vectorRenderer.Tuplets.Font;

				// Text
				var location = (start + end) * 0.5f;
				var textView = new VectorText(font, text, scale)
				{
					Position = location,
				};
				this.Items.Add(textView);

				if (!showBracket)
				{
					return;
				}

				// Bracket
				var textWidth = font.MeasureText(text, scale);
				var thickness = vectorRenderer.SpaceHeight * vectorRenderer.EngravingDefaults.TupletBracketThickness * scale;
				var normal = (end - start).normalized;
				// Each half of the bracket reaches from its end toward the centre and stops short
				// of the number; for example ends 200 apart and text 20 wide give half lengths of
				// 100 - 15 = 85.
				var length = (start - end).magnitude * 0.5f - textWidth * 0.75f;
				this.Items.Add(VectorLine.Horizontal(start, start + normal * length, thickness));
				this.Items.Add(VectorLine.Horizontal(end, end - normal * length, thickness));

				var up = new Vector2(0, vectorRenderer.SpaceHeight * direction);
				// The hooks are moved inward by half the line thickness, and their length is one
				// space toward the side given by direction.
				start += new Vector2(thickness * 0.5f, 0);
				end -= new Vector2(thickness * 0.5f, 0);
				this.Items.Add(VectorLine.Vertical(start, start + up, thickness));
				this.Items.Add(VectorLine.Vertical(end, end + up, thickness));
			}
		}

		/// <summary>
		/// Notes and Columns hold each entry once in first-seen order, while NoteHeads keeps every
		/// notehead added.
		/// </summary>
		private class TupletData
		{
			public readonly List<MeasureColumnView> Columns = new List<MeasureColumnView>();
			public int Direction;
			public readonly List<NoteheadView> NoteHeads = new List<NoteheadView>();
			public readonly List<NoteView> Notes = new List<NoteView>();
			public bool? ShowBracket;
			public string Text;

			public void Add(NoteheadView noteHead)
			{
				var note = noteHead.NoteView;

				if (!this.Notes.Contains(note))
				{
					this.Notes.Add(note);
				}

				var column = note.Column;
				if (!this.Columns.Contains(column))
				{
					this.Columns.Add(column);
				}

				this.NoteHeads.Add(noteHead);
			}
		}
	}
}
