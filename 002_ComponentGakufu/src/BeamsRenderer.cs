/*
 * Groups MusicXML beam markings into beam objects as notes are added, then at render time moves
 * stem ends so each beam sits on staff lines at a suitable slope and draws beam lines and hooks as
 * vector lines. Add and AddBeamTremolo both feed AddBeam, which keeps one open note list per beam
 * level in tempBeams and the current level-1 beam in latestBeam. A level-1 end moves the group
 * into beams, and higher levels become its children. Render then runs Adjust on each non-tab beam
 * before DrawBeams and DrawBeamGraceSlashes. Clear resets all of this state between uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Component_MusicXml;
using Component_Vector;

namespace Component_Gakufu
{
	public class BeamsRenderer
	{
		/// <summary>
		/// Finished level-1 beams. Each one carries its higher-level children and hooks, and each
		/// has at least one note, because an end always appends its own note.
		/// </summary>
		private readonly List<Beam> beams = new List<Beam>();
		/// <summary>
		/// Open note lists keyed by beam level. A begin replaces the list for its level, a continue
		/// appends only if that level is open, and an end moves the list into a beam and removes
		/// the key.
		/// </summary>
		private readonly Dictionary<Int32, List<NoteView>> tempBeams = new Dictionary<Int32, List<NoteView>>();

		/// <summary>
		/// Beam created by the latest level-1 begin. Children and hooks attach to it, and it stays
		/// set after its end until the next level-1 begin or Clear.
		/// </summary>
		private Beam latestBeam;

		/// <summary>
		/// Notes with no beam elements are ignored entirely. A beam element without a number is
		/// treated as level 1.
		/// </summary>
		public void Add(Note note, NoteView noteView)
		{
			if (note.Beams.Length == 0)
			{
				return;
			}

			// Remove fake stem and flag if creating a beam
			MarkNoteAsBeam(noteView);

			foreach (Component_MusicXml.Beam noteBeam in note.Beams)
			{
				AddBeam(noteView, noteBeam.Value, noteBeam.Number ?? 1);
			}
		}

		/// <summary>
		/// Only begin and end are handled, and every other value does nothing. Levels 1..beamCount
		/// are ordinary beams, and the next tremoloCount levels are tremolo strokes. For example,
		/// beamCount 1 and tremoloCount 2 give level 1 normal and levels 2 and 3 tremolo. For a
		/// half note with no real beams, the strokes are flagged non-tremolo, so DrawBeams does not
		/// trim them.
		/// </summary>
		public void AddBeamTremolo(NoteView noteView, BeamValue beamValue, Int32 beamCount, Int32 tremoloCount)
		{
			switch (beamValue)
			{
			case BeamValue.begin:
			case BeamValue.end:
				MarkNoteAsBeam(noteView);

				for (Int32 i = 1; i <= beamCount; i++)
				{
					AddBeam(noteView, beamValue, i);
				}
				Boolean halfTremolo = beamCount == 0 && noteView.NoteType == NoteTypeValue._2;
				for (Int32 i = beamCount + 1; i <= beamCount + tremoloCount; i++)
				{
					AddBeam(noteView, beamValue, i, !halfTremolo);
				}

				break;
			}
		}

		public void Clear()
		{
			beams.Clear();
			tempBeams.Clear();
			latestBeam = null;
		}

		/// <summary>
		/// Adjust must run first, because DrawBeams reads the stem ends it sets. Tab beams keep
		/// their stems as they are. RefreshBounds resizes notes after their stems change.
		/// </summary>
		public void Render(MusicFont musicFont)
		{
			foreach (Beam beam in beams)
			{
				if (!beam.Notes[0].IsTab)
				{
					beam.Adjust(musicFont);
					beam.RefreshBounds();
				}
			}

			DrawBeams(musicFont);
			DrawBeamGraceSlashes();
		}

		#region Private Methods

		/// <summary>
		/// Gives every stemless note a fake stem in the group's majority direction, so later code
		/// can read Stem.End on all notes.
		/// </summary>
		private static void CreateMissingFakeStems(IEnumerable<NoteView> notes)
		{
			Int32 direction = GetMainStemDirection(notes);
			foreach (NoteView noteView in notes)
			{
				if (noteView.Stem == null)
				{
					noteView.CreateFakeStem(direction);
				}
			}
		}

		/// <summary>
		/// Counts stems with direction 1 against all others. Ties, including a group with no stems,
		/// return 1.
		/// </summary>
		private static Int32 GetMainStemDirection(IEnumerable<NoteView> notes)
		{
			Int32 stemsUp = 0;
			Int32 stemsDown = 0;

			foreach (NoteView noteView in notes)
			{
				if (noteView.Stem != null)
				{
					if (noteView.Stem.Direction == 1)
					{
						++stemsUp;
					}
					else
					{
						++stemsDown;
					}
				}
			}

			Int32 direction;
			if (stemsUp >= stemsDown)
			{
				direction = 1;
			}
			else
			{
				direction = -1;
			}
			return direction;
		}

		private static void MarkNoteAsBeam(NoteView noteView)
		{
			if (noteView.Stem != null)
			{
				noteView.Stem.RemoveFlag();
			}
			noteView.Beamed = true;
		}

		/// <summary>
		/// A level-1 begin starts a new Beam, while higher-level begins only open a note list. Each
		/// end appends its note and closes its level: level 1 becomes a top-level beam, and other
		/// levels become children of latestBeam.
		/// </summary>
		private void AddBeam(NoteView noteView, BeamValue beamValue, Int32 number, Boolean tremolo = false)
		{
			if (beamValue == BeamValue.begin)
			{
				if (number == 1)
				{
					latestBeam = new Beam();
					latestBeam.Tremolo = tremolo;
				}

				tempBeams[number] = new List<NoteView> { noteView };
			}
			else if (beamValue == BeamValue.@continue)
			{
				if (tempBeams.ContainsKey(number))
				{
					tempBeams[number].Add(noteView);
				}
			}
			else if (beamValue == BeamValue.end)
			{
				// An end with no open list for its level, or before any level-1 begin, is dropped.
				if (latestBeam != null && tempBeams.ContainsKey(number))
				{
					if (number == 1)
					{
						tempBeams[number].Add(noteView);

						latestBeam.Number = number;
						latestBeam.Tremolo = tremolo;
						latestBeam.Notes.AddRange(tempBeams[number]);
						tempBeams.Remove(number);

						beams.Add(latestBeam);
					}
					else
					{
						tempBeams[number].Add(noteView);

						// ChildrenAdd also raises the parent's maxNumber, which later decides how
						// many levels the parent treats as stacked.
						Beam children = new Beam
						{
							Number = number,
							Tremolo = tremolo
						};
						children.Notes.AddRange(tempBeams[number]);
						tempBeams.Remove(number);

						latestBeam.ChildrenAdd(children);
					}
				}
			}
			else if (beamValue == BeamValue.forwardhook || beamValue == BeamValue.backwardhook)
			{
				if (latestBeam != null)
				{
					// Forward is used as a sign in DrawBeams: +1 draws the hook toward the parent
					// beam's last note, and -1 draws it the other way.
					Hook hook = new Hook
					{
						Forward = beamValue == BeamValue.forwardhook ? 1 : -1,
						Note = noteView,
						Number = number
					};
					latestBeam.HooksAdd(hook);
				}
			}
		}

		/// <summary>
		/// Only beams with two or more notes get a slash, placed on the first note's stem.
		/// </summary>
		private void DrawBeamGraceSlashes()
		{
			foreach (Beam beam in beams)
			{
				// Only draw one slash per beam
				if (beam.Notes.Count > 1)
				{
					NoteView noteView = beam.Notes[0];

					// Only draw grace slash if beam was created automatically from multiple grace notes
					if (noteView.IsSlashedGrace && noteView.Stem != null)
					{
						noteView.Stem.AddSlash();
					}
				}
			}
		}

		/// <summary>
		/// Draws one line per beam level between its first and last stems, then draws hooks for
		/// top-level beams. Children of top-level beams are drawn in the same loop as their
		/// parents.
		/// </summary>
		private void DrawBeams(MusicFont musicFont)
		{
			IEnumerable<Beam> subBeams = beams.SelectMany(b => b.Children);
			IEnumerable<Beam> allBeams = beams.Concat(subBeams);

			// Use this to shift stem lines horizontally
			Single noteheadOverlap = musicFont.Noteheads.BlackSprite.GetSize().x - (musicFont.SpaceHeight * musicFont.EngravingDefaults.StemThickness * 0.5f);
			// Half a stem thickness, added to each end of a beam line.
			Single extendLine = musicFont.SpaceHeight * musicFont.EngravingDefaults.StemThickness * 0.5f;

			// Lines
			foreach (Beam beam in allBeams)
			{
				List<NoteView> notes = beam.Notes;
				if (notes.Count < 2)
				{
					continue;
				}

				CreateMissingFakeStems(notes);

				NoteView firstNote = notes[0];
				NoteView lastNote = notes[notes.Count - 1];
				// Stem end is local to the note, so note and column positions are added to put it
				// in measure canvas space.
				Vector2 start = firstNote.Stem.End + firstNote.Position + firstNote.Column.Position;
				Vector2 end = lastNote.Stem.End + lastNote.Position + lastNote.Column.Position;

				Single scale = firstNote.ScaleModifier;
				start.x -= extendLine * scale;
				end.x += extendLine * scale;

				// A quarter space is half of the 0.5-space beam thickness set below.
				start.y += musicFont.SpaceHeight * 0.25f * firstNote.Direction * scale;
				end.y += musicFont.SpaceHeight * 0.25f * lastNote.Direction * scale;

				// Untwist is only non-zero after AdjustMixedDirection. With DistanceBetweenBeams
				// 0.75 and space 1, two levels give Untwist 1.25. Same-direction ends then shift
				// by 1.25-1.25=0, and opposite-direction ends shift by 1.25-0.5=0.75.
				if (!Mathf.Approximately(beam.Untwist, 0))
				{
					if (firstNote.Direction == lastNote.Direction)
					{
						if (beam.maxNumber + 1 == 2)
						{
							end.y += (beam.Untwist - (musicFont.SpaceHeight * 1.25f)) * lastNote.Direction * scale;
						}
					}
					else
					{
						end.y += (beam.Untwist - (musicFont.SpaceHeight * 0.5f)) * lastNote.Direction * scale;
					}
				}

				Single beamThickness = musicFont.SpaceHeight * 0.5f * scale;

				// Skip anti-alias if line is exactly horizontal
				Sprite antiAliasLine = !Mathf.Approximately(start.y, end.y) ? musicFont.AntiAliasLineSprite : null;
				if (antiAliasLine != null)
				{
					start.y -= 1.0f * firstNote.Direction * scale;
					end.y -= 1.0f * firstNote.Direction * scale;

					beamThickness += 2.0f * scale;
				}

				VectorLine line = VectorLine.Horizontal(start, end, beamThickness);
				line.Sprite = antiAliasLine;

				// Level n is offset n-1 gaps toward the first note's direction. For example, level
				// 3 with space 10 and distance 0.75 sits 15 units away.
				Int32 staggerCount = beam.Number - 1;
				if (staggerCount > 0)
				{
					Single staggerOffset = staggerCount * musicFont.SpaceHeight * beam.DistanceBetweenBeams * scale;
					line.Start.y += staggerOffset * firstNote.Direction;
					line.End.y += staggerOffset * firstNote.Direction;
				}

				// Tremolo strokes lose 0.7 space of horizontal length at each end. Dividing by the
				// dot product with right converts that horizontal amount into a length along the
				// slope, and a flat line gives a divisor of 1.
				if (beam.Tremolo)
				{
					Vector2 trimmingVector = line.End - line.Start;
					trimmingVector.Normalize();

					Single trimming = musicFont.SpaceHeight * 0.7f * scale;
					trimming /= Vector2.Dot(trimmingVector, Vector2.right);

					line.Start += trimmingVector * trimming;
					line.End -= trimmingVector * trimming;
				}

				line.SizeToFit();

				// The whole line goes on the first note's measure canvas.
				firstNote.MeasureView.VectorCanvas.Add(line);
			}

			// Hooks
			foreach (Beam beam in beams)
			{
				if (beam.Hooks.Count == 0)
				{
					continue;
				}

				CreateMissingFakeStems(beam.Notes);

				NoteView lastNote = beam.Notes[beam.Notes.Count - 1];
				Vector2 localHookEnd = lastNote.Stem.End + lastNote.Position + lastNote.Column.Position;

				NoteView firstNote = beam.Notes[0];
				Vector2 localHookStart = firstNote.Stem.End + firstNote.Position + firstNote.Column.Position;

				// Each hook follows the direction from the first to the last stem, so it is
				// parallel to the main beam.
				Vector2 standardDirection = (localHookEnd - localHookStart);
				standardDirection.Normalize();

				// Converts the horizontal hook length into a length along that direction.
				Single extendHook = noteheadOverlap / Vector2.Dot(standardDirection, Vector2.right);

				foreach (Hook hook in beam.Hooks)
				{
					// Hook levels use a fixed 0.75-space gap rather than DistanceBetweenBeams.
					Int32 staggerCount = hook.Number - 1;

					NoteView note = hook.Note;
					Single scale = note.ScaleModifier;

					Vector2 start = note.Stem.End + note.Position + note.Column.Position;
					Vector2 end = start + standardDirection * extendHook * scale * hook.Forward;

					start.y += musicFont.SpaceHeight * 0.25f * note.Direction * scale;
					end.y += musicFont.SpaceHeight * 0.25f * note.Direction * scale;

					Single hookThickness = musicFont.SpaceHeight * 0.5f * scale;

					// Skip anti-alias if line is exactly horizontal
					Sprite antiAliasLine = !Mathf.Approximately(start.y, end.y) ? musicFont.AntiAliasLineSprite : null;
					if (antiAliasLine != null)
					{
						start.y -= 1.0f * note.Direction * scale;
						end.y -= 1.0f * note.Direction * scale;

						hookThickness += 2.0f * scale;
					}

					VectorLine line = VectorLine.Horizontal(start, end, hookThickness);
					line.Sprite = antiAliasLine;

					if (staggerCount > 0)
					{
						line.Start.y += staggerCount * musicFont.SpaceHeight * note.Direction * 0.75f * scale;
						line.End.y += staggerCount * musicFont.SpaceHeight * note.Direction * 0.75f * scale;
					}

					line.SizeToFit();

					note.MeasureView.VectorCanvas.Add(line);
				}
			}
		}

		#endregion

		#region Private Classes

		/// <summary>
		/// One beam level and its notes. A top-level instance also holds its higher levels as
		/// children, plus its hooks. maxNumber + 1 is the level count that Adjust calls flags.
		/// </summary>
		private class Beam
		{
			private enum Direction
			{
				Horizontal,
				Rising,
				Falling
			}

			private enum Side
			{
				Start,
				End
			}

			private readonly List<Beam> children = new List<Beam>();
			private readonly List<Hook> hooks = new List<Hook>();
			public readonly List<NoteView> Notes = new List<NoteView>();

			/// <summary>
			/// Gap between stacked levels in spaces. AttachSidesToLines raises it to 0.8333333 for
			/// four levels.
			/// </summary>
			public Single DistanceBetweenBeams = 0.75f;
			/// <summary>
			/// Highest child or hook number minus one. It stays 0 for a beam with no children or
			/// hooks.
			/// </summary>
			public Int32 maxNumber;

			public Int32 Number;
			public Boolean Tremolo;
			/// <summary>
			/// Full height of the stacked levels, set by AdjustMixedDirection and copied to
			/// children.
			/// </summary>
			public Single Untwist;

			#region Private Variables

			// Temp refs
			private NoteView firstNote;
			/// <summary>
			/// Cached by Adjust and only meaningful after it has run.
			/// </summary>
			private StemView firstStem;
			private NoteView lastNote;
			private StemView lastStem;
			private Int32 notesCount;

			#endregion

			#region Public Properties

			public IEnumerable<Beam> Children
			{
				get { return children; }
			}

			public IList<Hook> Hooks
			{
				get { return hooks; }
			}

			#endregion

			#region Public Methods

			/// <summary>
			/// Needs at least two notes. Mixed stem directions take a separate path. Otherwise the
			/// beam is made flat or sloped, its ends are snapped to lines, and middle stems are
			/// interpolated between them.
			/// </summary>
			public void Adjust(MusicFont font)
			{
				notesCount = Notes.Count;
				if (notesCount <= 1)
				{
					return;
				}

				CreateMissingFakeStems(Notes);

				// Pick main references
				firstNote = Notes[0];
				lastNote = Notes[notesCount - 1];

				firstStem = firstNote.Stem;
				lastStem = lastNote.Stem;

				if (IsMixedDirection())
				{
					AdjustMixedDirection(font);
					return;
				}

				NoteView peakNote;
				Direction slopeDirection = CalculateSlopeDirection(out peakNote);

				// The returned side is the one with the smaller anchor Y for direction 1, or the
				// larger otherwise. Equal anchors give End.
				Side tallestSide = CalculateShortestSide();

				if (slopeDirection == Direction.Horizontal)
				{
					// Only attach the next stem if there's a peak (opinionated)
					if (peakNote != null)
					{
						// With a middle peak, both ends take the peak's stem end, giving a flat
						// beam.
						firstStem.EndY = peakNote.Stem.End.y;
						lastStem.EndY = peakNote.Stem.End.y;
					}
					else
					{
						// Pick tallest note and attach the other one to it
						if (tallestSide == Side.Start)
						{
							lastStem.EndY = firstStem.End.y;
						}
						else
						{
							firstStem.EndY = lastStem.End.y;
						}
					}

					// Attach stems to lines
					AttachSidesToLines(firstNote);
					AttachSidesToLines(lastNote);
				}
				else
				{
					// Attach stems to lines before any slope calculation
					AttachSidesToLines(firstNote);
					AttachSidesToLines(lastNote);

					Single slope = CalculateSlopeAmount();
					ApplySlopeToSides(font, slope, tallestSide, slopeDirection, maxNumber + 1);
				}

				// Applies only with three or more notes.
				InterpolateMiddleNotes();
			}

			public void ChildrenAdd(Beam childrenBeam)
			{
				children.Add(childrenBeam);

				Int32 staggerCount = childrenBeam.Number - 1;
				if (staggerCount > maxNumber)
				{
					maxNumber = staggerCount;
				}
			}

			public void HooksAdd(Hook hook)
			{
				hooks.Add(hook);

				Int32 staggerCount = hook.Number - 1;
				if (staggerCount > maxNumber)
				{
					maxNumber = staggerCount;
				}
			}

			public void RefreshBounds()
			{
				foreach (NoteView note in Notes)
				{
					note.SizeToFit();
				}
			}

			#endregion

			#region Private Methods

			/// <summary>
			/// Returns 0 for an empty list, otherwise the mean anchor Y.
			/// </summary>
			private static Single CalculateAverageAnchorNoteY(List<NoteView> notes)
			{
				Int32 noteCount = notes.Count;
				if (noteCount == 0)
				{
					return 0;
				}

				if (noteCount == 1)
				{
					return notes[0].Stem.AnchorNoteY;
				}

				Single totalAnchorNoteY = 0;
				foreach (NoteView noteView in notes)
				{
					totalAnchorNoteY += noteView.Stem.AnchorNoteY;
				}

				return totalAnchorNoteY / noteCount;
			}

			/// <summary>
			/// Picks a middle height parallelY and places each stem end half of Untwist away from
			/// it by direction, so the stacked levels straddle it. Notes on two staves use the
			/// midpoint of the two staff middles. Otherwise the midpoint of the two direction
			/// groups' average anchors is rounded to a staff line.
			/// </summary>
			private void AdjustMixedDirection(MusicFont font)
			{
				Int32 flags = maxNumber + 1;

				Single parallelY;
				Int32 staffTop;
				Int32 staffBottom;
				if (IsMixedStaff(out staffTop, out staffBottom))
				{
					var stave1 = Notes[0].MeasureView.Staves[staffTop];
					var stave2 = Notes[0].MeasureView.Staves[staffBottom];

					parallelY = (stave1.Middle + stave2.Middle) * 0.5f;
				}
				else
				{
					// Gather notes of each direction
					List<NoteView> upNotes = new List<NoteView>();
					List<NoteView> downNotes = new List<NoteView>();

					foreach (NoteView noteView in Notes)
					{
						if (noteView.Direction == 1)
						{
							downNotes.Add(noteView);
						}
						else
						{
							upNotes.Add(noteView);
						}
					}

					// Grab average anchor notes
					Single avgDownAnchorNoteY = CalculateAverageAnchorNoteY(upNotes);
					Single avgUpAnchorNoteY = CalculateAverageAnchorNoteY(downNotes);

					// Translate stem ends to parallel lines (split lines)
					parallelY = (avgDownAnchorNoteY + avgUpAnchorNoteY) * 0.5f;

					StaffData staff = Notes[0].Staff;
					Single parallelYLine = Mathf.Round(staff.YToLine(parallelY));

					// For two levels the rounded line is nudged by 0.375 line.
					if (flags == 2)
					{
						// Increase half of a space if it's double beams and falls exactly on two lines
						parallelYLine += 0.5f * 0.75f;
					}

					parallelY = staff.LineToY(parallelYLine);
				}

				Single unitBeamHeight = font.SpaceHeight * 0.5f;
				Single unitBetweenBeamHeight = font.SpaceHeight * (DistanceBetweenBeams - 0.5f);
				// Total stack height. For example, with 3 levels, space 1 and distance 0.75, this
				// is 3*0.5 + 2*0.25 = 2.0.
				Untwist = flags * unitBeamHeight + (flags - 1) * unitBetweenBeamHeight;
				foreach (Beam children in Children)
				{
					children.Untwist = Untwist;
				}

				foreach (NoteView noteView in Notes)
				{
					noteView.Stem.EndY = parallelY - Untwist * 0.5f * noteView.Direction;
				}
			}

			/// <summary>
			/// Sets the short end from the tall end plus a signed offset. Three or more levels on
			/// normal notes force slope 1.0, which always reaches the generic branch. Quarter and
			/// half slopes for normal notes depend on whether the tall end lies exactly on a line.
			/// </summary>
			private void ApplySlopeToSides(MusicFont font, Single slope, Side shortestSide, Direction direction, Int32 flags)
			{
				if (notesCount <= 1)
				{
					return;
				}

				Boolean isGrace = firstNote.IsGrace;
				Boolean isCue = firstNote.IsCue;

				if (flags >= 3 && !isGrace)
				{
					slope = 1.0f;
				}

				Boolean lowerShortestSide = shortestSide == Side.Start;
				Int32 shortestSideFactor = lowerShortestSide ? -1 : 1;
				// Both factors are ±1, and their product gives the sign of each offset.
				Int32 directionFactor = direction == Direction.Rising ? 1 : -1;

				if (!isGrace && !isCue && Mathf.Approximately(slope, 1.0f * 0.25f))
				{
					Single horizontalExtension = font.SpaceHeight * 0.25f;

					// Attach tall note side
					StemView tallStem = lowerShortestSide ? firstStem : lastStem;

					// Attach short note side and alter slightly the tall side to sum up slope
					StemView shortStem = lowerShortestSide ? lastStem : firstStem;

					Single unboundedY = tallStem.NoteView.Staff.YToLine(tallStem.EndY);
					// A zero fractional part means the end lies exactly on a line.
					if (Mathf.Approximately(0, unboundedY - (Int32)unboundedY))
					{
						// Example: tall end on a line with one level. The short end copies it,
						// then the tall end moves a quarter space, leaving a quarter-space
						// difference.
						if (flags == 3)
						{
							tallStem.EndY += horizontalExtension * directionFactor * shortestSideFactor;
						}

						shortStem.EndY = tallStem.EndY;
						tallStem.EndY -= horizontalExtension * directionFactor * shortestSideFactor;
					}
					else
					{
						if (flags == 1)
						{
							tallStem.EndY -= horizontalExtension * directionFactor * shortestSideFactor;
						}

						shortStem.EndY = tallStem.EndY + horizontalExtension * directionFactor * shortestSideFactor;
					}
				}
				else if (!isGrace && !isCue && Mathf.Approximately(slope, 1.0f * 0.5f))
				{
					Single dragY = font.SpaceHeight * 0.25f;
					Single horizontalExtension = font.SpaceHeight * 0.5f;

					// Attach tall note side
					StemView tallStem = lowerShortestSide ? firstStem : lastStem;

					// Attach short note side and alter slightly the tall side to sum up slope
					StemView shortStem = lowerShortestSide ? lastStem : firstStem;

					Single unboundedY = tallStem.NoteView.Staff.YToLine(tallStem.EndY);
					if (!Mathf.Approximately(0, unboundedY - (Int32)unboundedY))
					{
						// Example: two levels with the tall end off a line. The drag is 0.25*2 +
						// 0.25 = 0.75 space.
						Single totalDragY = dragY * flags;
						if (flags == 2)
						{
							totalDragY += dragY;
						}

						tallStem.EndY -= totalDragY * directionFactor * shortestSideFactor;
					}

					shortStem.EndY = tallStem.EndY + horizontalExtension * directionFactor * shortestSideFactor;
					if (flags == 2)
					{
						shortStem.EndY += dragY * directionFactor * shortestSideFactor;
					}
				}
				else
				{
					// Generic case: the offset is simply the slope times one space.
					Single rawSlopeY = font.SpaceHeight * slope;
					StemView tallStem = lowerShortestSide ? firstStem : lastStem;
					StemView shortStem = lowerShortestSide ? lastStem : firstStem;
					shortStem.EndY = tallStem.EndY + rawSlopeY * directionFactor * shortestSideFactor;
				}
			}

			/// <summary>
			/// Works in staff line units. Grace and cue notes are left as they are. Ends that are
			/// not exactly on a line are moved according to the number of levels.
			/// </summary>
			private void AttachSidesToLines(NoteView note)
			{
				if (note.IsGrace || note.IsCue)
				{
					return;
				}

				StemView stem = note.Stem;
				StaffData staff = note.Staff;

				Single normalY = staff.YToLine(stem.EndY);

				Single translatedY = normalY;
				Int32 flags = maxNumber + 1;

				Boolean yBounded = Mathf.Approximately(0, normalY - (Int32)normalY);
				// One or two levels: an off-line end moves a quarter line against the stem
				// direction.
				if (flags <= 2)
				{
					// Tighten beam
					if (!yBounded)
					{
						translatedY -= 1.0f * 0.25f * stem.Direction;
					}
				}
				else if (flags <= 4)
				{
					if (!yBounded)
					{
						if (stem.Direction == 1)
						{
							translatedY = Mathf.Ceil(translatedY);
						}
						else
						{
							translatedY = Mathf.Floor(translatedY);
						}
					}

					if (flags == 4)
					{
						// Four levels widen the gap for this beam and all its children.
						DistanceBetweenBeams = 0.8333333f;
						foreach (Beam beam in children)
						{
							beam.DistanceBetweenBeams = DistanceBetweenBeams;
						}
					}
				}
				else
				{
					if (!yBounded)
					{
						if (stem.Direction == 1)
						{
							translatedY = Mathf.Ceil(translatedY);
						}
						else
						{
							translatedY = Mathf.Floor(translatedY);
						}
					}

					// Five or more levels add extra line offsets after rounding: +0.5 for 5, +0.25
					// for 6, +1 for 7, and +1-0.25=+0.75 for 8.
					if (flags == 5)
					{
						translatedY += 0.5f * stem.Direction;
					}

					if (flags == 6)
					{
						translatedY += 1.0f * 0.25f * stem.Direction;
					}

					if (flags > 6)
					{
						translatedY += 1.0f * stem.Direction;
					}

					if (flags == 8)
					{
						translatedY -= 0.25f * stem.Direction;
					}
				}

				// Ends already on a line with 4, 6 or 8 levels move one more whole line.
				if (yBounded)
				{
					switch (flags)
					{
					case 4:
					case 6:
					case 8:
						translatedY += 1.0f * stem.Direction;
						break;
					}
				}

				if (!Mathf.Approximately(normalY, translatedY))
				{
					stem.EndY = staff.LineToY(translatedY);
				}
			}

			private Side CalculateShortestSide()
			{
				Side tallestSide;
				if (firstNote.Stem.Direction == 1)
				{
					tallestSide = firstStem.AnchorNoteY < lastStem.AnchorNoteY ? Side.Start : Side.End;
				}
				else
				{
					tallestSide = firstStem.AnchorNoteY > lastStem.AnchorNoteY ? Side.Start : Side.End;
				}
				return tallestSide;
			}

			/// <summary>
			/// Returns the slope in spaces. Two notes give 0.25 if they are closer than 2.5
			/// noteheads, else 0.5. Three or four notes give 0.5. More notes give 1.0 only beyond
			/// 10 noteheads, so 5 notes spanning 12 noteheads give 1.0.
			/// </summary>
			private Single CalculateSlopeAmount()
			{
				Single distance = Mathf.Abs(firstNote.GlobalPosition.x - lastNote.GlobalPosition.x);
				Single noteheadWidth = firstNote.NoteheadWidth;

				if (notesCount <= 2)
				{
					return distance < noteheadWidth * 2.5f ? 0.25f : 0.5f;
				}

				if (notesCount <= 4)
				{
					return 0.5f;
				}

				if (distance < noteheadWidth * 3)
				{
					return 1.0f * 0.5f;
				}

				if (distance > noteheadWidth * 10)
				{
					return 1.0f;
				}

				return 1.0f * 0.5f;
			}

			/// <summary>
			/// A concave group, or any unpitched note, yields Horizontal. Otherwise a start anchor
			/// Y greater than the end gives Rising, and a smaller one gives Falling.
			/// </summary>
			private Direction CalculateSlopeDirection(out NoteView peak)
			{
				if (IsConcave(out peak))
				{
					return Direction.Horizontal;
				}

				Single startY = firstStem.AnchorNoteY;
				Single endY = lastStem.AnchorNoteY;

				Direction systemDirection;
				if (startY > endY)
				{
					systemDirection = Direction.Rising;
				}
				else if (startY < endY)
				{
					systemDirection = Direction.Falling;
				}
				else
				{
					systemDirection = Direction.Horizontal;
				}

				foreach (NoteView noteView in Notes)
				{
					if (noteView.IsUnpitched)
					{
						return Direction.Horizontal;
					}
				}

				return systemDirection;
			}

			/// <summary>
			/// Places each middle stem on the straight line between the end stems by x. For
			/// example, ends at y 10 and 20 with a note halfway across give 15.
			/// </summary>
			private void InterpolateMiddleNotes()
			{
				if (notesCount <= 2)
				{
					return;
				}

				Single globalY1 = firstStem.End.y;
				Single globalY2 = lastStem.End.y;
				Single globalX1 = firstNote.GlobalPosition.x;
				Single globalX2 = lastNote.GlobalPosition.x;

				// Translate middle stems positions following the slope from the first stem
				for (Int32 i = 1; i < Notes.Count - 1; i++)
				{
					NoteView note = Notes[i];
					Single globalX = note.GlobalPosition.x;
					Single globalXRatio = (globalX - globalX1) / (globalX2 - globalX1);
					note.Stem.EndY = Mathf.Lerp(globalY1, globalY2, globalXRatio);
				}
			}

			/// <summary>
			/// Looks for a middle anchor beyond both ends within a tolerance of 0.025. This means
			/// at or below the smaller end for direction 1, or at or above the larger end
			/// otherwise. Each match tightens the bound, so the peak is the last extreme match.
			/// </summary>
			private Boolean IsConcave(out NoteView peak)
			{
				peak = null;
				if (notesCount <= 2)
				{
					return false;
				}

				Single firstAnchorNoteY = firstStem.AnchorNoteY;
				Single lastAnchorNoteY = lastStem.AnchorNoteY;

				if (firstStem.Direction == 1)
				{
					Single minY = Mathf.Min(firstAnchorNoteY, lastAnchorNoteY);

					// Check if there's a middle note higher than both first and last notes
					for (Int32 i = 1; i < notesCount - 1; i++)
					{
						Single anchorNoteY = Notes[i].Stem.AnchorNoteY;
						const Single TOLERANCE = 1.0f * 0.05f * 0.5f;

						// There could be more than one solution
						// We'll assume only the nearest-ending note to the end is the peak
						if ((anchorNoteY - TOLERANCE) <= minY)
						{
							peak = Notes[i];
							minY = anchorNoteY;
						}
					}

					return peak != null;
				}

				// Prioritize latest y
				Single maxY = Mathf.Max(firstAnchorNoteY, lastAnchorNoteY);

				// Check if there's a middle note higher than both first and last notes
				for (Int32 i = 1; i < notesCount - 1; i++)
				{
					Single anchorNoteY = Notes[i].Stem.AnchorNoteY;
					const Single TOLERANCE = 1.0f * 0.05f * 0.5f;

					// There could be more than one solution
					// We'll assume only the nearest-ending note to the end is the peak
					if ((anchorNoteY + TOLERANCE) >= maxY)
					{
						peak = Notes[i];
						maxY = anchorNoteY;
					}
				}

				return peak != null;
			}

			/// <summary>
			/// True as soon as two neighbouring notes differ in direction.
			/// </summary>
			private Boolean IsMixedDirection()
			{
				Int32 lastDirection = Notes[0].Direction;
				for (Int32 i = 1; i < Notes.Count; i++)
				{
					Int32 currentDirection = Notes[i].Direction;
					if (currentDirection != lastDirection)
					{
						return true;
					}
					lastDirection = currentDirection;
				}
				return false;
			}

			/// <summary>
			/// Reports the first staff change, with staffTop set to the later note's index. It
			/// returns 0 for both when every note shares a staff.
			/// </summary>
			private Boolean IsMixedStaff(out Int32 staffTop, out Int32 staffBottom)
			{
				Int32 lastStaffIndex = Notes[0].GlobalStaffIndex;

				for (Int32 i = 1; i < Notes.Count; i++)
				{
					Int32 currentStaffIndex = Notes[i].GlobalStaffIndex;
					if (currentStaffIndex != lastStaffIndex)
					{
						staffTop = currentStaffIndex;
						staffBottom = lastStaffIndex;
						return true;
					}
					lastStaffIndex = currentStaffIndex;
				}

				staffTop = staffBottom = 0;
				return false;
			}

			#endregion
		}

		/// <summary>
		/// Beam stub on one note: Forward is ±1 for its side, and Number is its beam level.
		/// </summary>
		private class Hook
		{
			public Int32 Forward;
			public NoteView Note;
			public Int32 Number;
		}

		#endregion
	}
}
