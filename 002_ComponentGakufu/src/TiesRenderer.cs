/*
 * Collects ties from the notes' MusicXML tied notations and draws them as curves. AddIfNeeded is
 * called for each notehead in score order; starts open a tie under a key, continue adds noteheads,
 * and stop completes it and moves it into the finished list. Render then curves every finished tie
 * from its first to its last notehead, split across measures as needed. Clear drops both open and
 * finished ties.
 */
using System.Collections.Generic;
using Component_MusicXml;
using UnityEngine;

namespace Component_Gakufu
{
	public class TiesRenderer
	{
		/// <summary>
		/// Open ties by key; entries are removed when their stop is seen, so anything left here is
		/// never drawn.
		/// </summary>
		private readonly Dictionary<string, Tie> registry = new Dictionary<string, Tie>();
		private readonly List<Tie> ties = new List<Tie>();

		public void AddIfNeeded(NoteheadView noteheadView)
		{
			var note = noteheadView.Note;
			if (note.Notations == null)
			{
				return;
			}

			foreach (var notation in note.Notations)
			{
				if (notation.Values == null)
				{
					continue;
				}

				foreach (var notationValue in notation.Values)
				{
					if (!(notationValue is Tied notationTied))
					{
						continue;
					}

					// The key includes the tie number, so two ties on the same pitch and staff can
					// be open at once if they are numbered apart.
					var key = CalculateKey(noteheadView.StaffIndex, note, notationTied);
					Add(key, noteheadView, notationTied.Type, notationTied.Orientation);
				}
			}
		}

		public void Clear()
		{
			this.registry.Clear();
			this.ties.Clear();
		}

		public void Render(MusicFont font)
		{
			foreach (var tie in this.ties)
			{
				var startNotehead = tie.Notes[0];
				var endNotehead = tie.Notes[tie.Notes.Count - 1];

				// Notehead, note and column positions are summed to get the notehead's position
				// inside its measure.
				var start = startNotehead.Position + startNotehead.NoteView.Position + startNotehead.NoteView.Column.Position;
				var end = endNotehead.Position + endNotehead.NoteView.Position + endNotehead.NoteView.Column.Position;

				// An explicit over orientation gives -1 and under gives 1; without one the tie
				// follows the start note's Direction.
				int direction = tie.Orientation.HasValue
						? (tie.Orientation == OverUnder.Over ? -1 : 1)
						: startNotehead.NoteView.Direction;

				var startIsChord = startNotehead.NoteView.Noteheads.Count > 1;
				var endIsChord = endNotehead.NoteView.Noteheads.Count > 1;

				// A tie between single notes stays short unless its side conflicts with the note
				// directions: direction 1 with an end note of direction -1, or direction -1 with a
				// start note of direction 1, switches to the long form.
				var shortTie = !startIsChord && !endIsChord;
				if (shortTie)
				{
					if (direction == 1 && endNotehead.NoteView.Direction == -1)
					{
						shortTie = false;
					}

					if (direction == -1 && startNotehead.NoteView.Direction == 1)
					{
						shortTie = false;
					}
				}

				if (shortTie)
				{
					const float xOffset = 8;
					// Short ties run from just inside the start notehead to just inside the end
					// one, so start.x moves by 26.5 and end.x by only 10.5.
					start.x += 18.5f + xOffset;
					end.x += 18.5f - xOffset;

					float yOffset = font.SpaceHeight * 0.15f;
					start.y += (yOffset + startNotehead.Size.y * 0.5f) * direction;
					end.y += (yOffset + endNotehead.Size.y * 0.5f) * direction;
				}
				else
				{
					const float xGap = 6f;
					// Long ties run from 6 past the right edge of the start note to 6 before the
					// left edge of the end note; subtracting the notehead's own x makes these
					// edges relative to the note rather than to the notehead.
					start.x += startNotehead.NoteView.RightWidth + xGap - startNotehead.Position.x;
					end.x -= endNotehead.NoteView.LeftWidth + xGap + endNotehead.Position.x;

					const float yOffset = 0.25f;
					start.y += font.SpaceHeight * yOffset * direction;
					end.y += font.SpaceHeight * yOffset * direction;
				}

				var height = font.SpaceHeight * 1f;
				var thickness = font.SpaceHeight * font.EngravingDefaults.SlurMidpointThickness;

				// The callback runs once for each measure the tie crosses, receiving that
				// segment's endpoints, and adds one slur-shaped curve to that measure's canvas.
				MeasureView.RenderMultiMeasureSpan(startNotehead.NoteView.MeasureView, start, endNotehead.NoteView.MeasureView, end,
					-font.SpaceHeight * 2f, -font.SpaceHeight * 0.5f,
					(measure, s, e, i, count) =>
					{
						var bezier = SlursRenderer.CreateSlurView(s, e, direction, height, thickness);
						bezier.Sprite = font.AntiAliasLineSprite;
						measure.VectorCanvas.Add(bezier);
					});
			}
		}

		private static string CalculateKey(int staffIndex, Note note, Tied tied)
		{
			// Unnumbered ties use number 0.
			var number = tied.Number.HasValue ? tied.Number.GetValueOrDefault() : 0;
			if (note.Pitch != null)
			{
				var step = note.Pitch.Step;
				var octave = note.Pitch.Octave;
				var alter = note.Pitch.Alter;
				// Pitched notes key on step, octave and alter, so a tie only joins notes of the
				// same spelled pitch on the same staff.
				return $"{staffIndex}_{step}_{octave}_{alter}_{number}";
			}

			if (note.Unpitched != null)
			{
				var displayStep = note.Unpitched.DisplayStep;
				var displayOctave = note.Unpitched.DisplayOctave;
				return $"{staffIndex}_{displayStep}_{displayOctave}_{number}";
			}

			// Notes with neither pitch nor unpitched data share one key per staff and number.
			return $"{staffIndex}_{number}";
		}

		private void Add(string key, NoteheadView note, StartStopContinue tiedType, OverUnder? orientation)
		{
			var containsKey = this.registry.ContainsKey(key);

			if (tiedType == StartStopContinue.Start)
			{
				// A start always opens a new tie and replaces any open tie under the same key.
				var newTie = new Tie();
				newTie.Notes.Add(note);
				newTie.Orientation = orientation;
				this.registry[key] = newTie;
			}
			else if (tiedType == StartStopContinue.Continue)
			{
				// A continue or stop with no matching start is ignored.
				if (containsKey)
				{
					var tie = this.registry[key];
					tie.Notes.Add(note);
				}
			}
			else if (tiedType == StartStopContinue.Stop)
			{
				if (containsKey)
				{
					var tie = this.registry[key];
					tie.Notes.Add(note);
					this.ties.Add(tie);
					this.registry.Remove(key);

					// The end note of each completed tie gets a minimum padding of 48.
					note.NoteView.MinPadding = 48;
				}
			}
		}

		/// <summary>
		/// Notes keeps noteheads in the order they were added, so Render uses the first and last as
		/// the tie's ends.
		/// </summary>
		private class Tie
		{
			public OverUnder? Orientation;
			public readonly List<NoteheadView> Notes = new List<NoteheadView>();
		}
	}
}
