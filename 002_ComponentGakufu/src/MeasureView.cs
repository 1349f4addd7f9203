using System;
using System.Collections.Generic;
using System.Linq;
using Component_MusicXml;
using Component_Vector;
using UnityEngine;

namespace Component_Gakufu
{
	/// <summary>
	/// One measure of the score across the selected parts, drawn on a canvas of its own: the
	/// columns of notes (one per tick), the header at a system start, the footer that announces
	/// the next measure's clef, key and time, the barlines and the staff lines. x grows to the
	/// right from the measure's left edge and y grows downward from the top of the first staff.
	/// The score view builds it with Create, then calls After1, lays the measures out (which may
	/// call ConvertToSystemStart and Grow) and calls After2.
	/// </summary>
	public class MeasureView : MonoBehaviour
	{
		public readonly List<MeasureColumnView> Columns = new List<MeasureColumnView>();

		public readonly List<LyricView> LyricViews = new List<LyricView>();

		/// <summary>
		/// Where the staff lines and the first barline begin; braces sit to its left.
		/// </summary>
		public float leftMargin;

		/// <summary>
		/// The room between the last column and the right edge, barline included.
		/// </summary>
		public float rightMargin;

		private readonly ArpeggiateRenderer arpeggiateRenderer = new ArpeggiateRenderer();

		private MeasureFooterView footer;

		private bool isSystemStart;

		private BarlineView leftBarline;

		/// <summary>
		/// The room between leftMargin and the start of the header or the columns, made for the
		/// left barline.
		/// </summary>
		private float leftPadding;

		/// <summary>
		/// How far the previous measure moved this measure's left barline (see
		/// MoveBeforeMeasureGroup); applied to a left barline set later too.
		/// </summary>
		private float beforeMeasureGroupOffset;

		private BarlineView rightBarline;

		private float width;

		public float Bottom { get; private set; }

		/// <summary>
		/// How far drawing reaches past the right edge (a slur or tie running on into the next
		/// measure of the system).
		/// </summary>
		public float ExtraWidth { get; private set; }

		public MeasureHeaderView Header { get; private set; }

		/// <summary>
		/// The bottom of the last staff.
		/// </summary>
		public float Height { get; private set; }

		public BarlineView LeftBarline
		{
			get { return leftBarline; }
			set
			{
				leftBarline = value;
				if (leftBarline != null)
					leftBarline.Position.x += beforeMeasureGroupOffset;
			}
		}

		public MeasureData MeasureData { get; private set; }

		public MeasureView NextMeasureView { get; set; }

		public MeasureView PrevMeasureView { get; set; }

		public RectTransform RectTransform { get; private set; }

		public BarlineView RightBarline
		{
			set { rightBarline = value; }
		}

		public ScoreView ScoreView { get; private set; }

		public PartsData Staves { get; private set; }

		/// <summary>
		/// The index of the system (line of measures) the measure is laid out in.
		/// </summary>
		public int System { get; set; }

		/// <summary>
		/// The highest point drawn (0 or above the first staff, so 0 or less).
		/// </summary>
		public float Top { get; private set; }

		public VectorCanvas VectorCanvas { get; private set; }

		public float Width
		{
			get { return width; }
			set
			{
				width = value;
				UpdateRectSize();
			}
		}

		/// <summary>
		/// Makes the measure's object under the score view and builds its columns of notes, laid
		/// out one after the other. The previous measure is the last one the score view holds.
		/// </summary>
		public static MeasureView Create(ScoreView scoreView, MeasureData measureData)
		{
			var measureObject = new GameObject("Measure " + (measureData.Index + 1), typeof(RectTransform));
			var rectTransform = measureObject.GetComponent<RectTransform>();
			rectTransform.SetParent(scoreView.transform, false);
			// The canvas draws from its top-left corner with y downward, so the measure hangs from
			// its top-left corner as well.
			rectTransform.anchorMin = new Vector2(0f, 1f);
			rectTransform.anchorMax = new Vector2(0f, 1f);
			rectTransform.pivot = new Vector2(0f, 1f);

			var measureView = measureObject.AddComponent<MeasureView>();
			measureView.RectTransform = rectTransform;
			measureView.ScoreView = scoreView;
			measureView.MeasureData = measureData;
			measureView.Staves = scoreView.ScoreData.Staves;
			measureView.PrevMeasureView = scoreView.Measures.Count > 0 ? scoreView.Measures[scoreView.Measures.Count - 1] : null;

			var musicFont = scoreView.MusicFont;
			measureView.VectorCanvas = measureObject.AddComponent<VectorCanvas>();
			measureView.VectorCanvas.Initialize(musicFont.WhiteSprite, musicFont.Color, scoreView.ScoreMaterial);

			measureView.Build(musicFont);
			return measureView;
		}

		/// <summary>
		/// Splits a line or curve from a point of one measure to a point of a later one into one
		/// piece per system, each drawn by the measure that starts it. A piece that runs on to
		/// the next system ends endOffset from the right edge of its last measure; a piece that
		/// continues from the previous system starts startOffset from the first column of its
		/// measure. Points are in the coordinates of their own measure; the action gets them in
		/// the coordinates of the measure that draws, with the piece's index and the count.
		/// </summary>
		public static void RenderMultiMeasureSpan(
			MeasureView start,
			Vector2 startPosition,
			MeasureView end,
			Vector2 endPosition,
			float endOffset,
			float startOffset,
			Action<MeasureView, Vector2, Vector2, int, int> render)
		{
			// The systems between start and end, each as its first and last measure.
			var pieces = new List<KeyValuePair<MeasureView, MeasureView>>();
			var first = start;
			var measure = start;
			while (measure != end && measure.NextMeasureView != null)
			{
				var next = measure.NextMeasureView;
				if (next.System != measure.System)
				{
					pieces.Add(new KeyValuePair<MeasureView, MeasureView>(first, measure));
					first = next;
				}

				measure = next;
			}

			// An end that does not follow start is drawn from start as if both were in one system.
			if (measure != end)
			{
				render(start, startPosition, endPosition + new Vector2(start.DistanceTo(end), 0f), 0, 1);
				return;
			}

			pieces.Add(new KeyValuePair<MeasureView, MeasureView>(first, end));

			var count = pieces.Count;
			for (var i = 0; i < count; i++)
			{
				var owner = pieces[i].Key;
				var last = pieces[i].Value;

				// Pieces between the first and the last keep the height of the start.
				Vector2 s;
				if (i == 0)
					s = startPosition;
				else
					s = new Vector2(owner.GetFirstColumnX() + startOffset, i == count - 1 ? endPosition.y : startPosition.y);

				Vector2 e;
				if (i == count - 1)
					e = endPosition + new Vector2(owner.DistanceTo(end), 0f);
				else
					e = new Vector2(owner.DistanceTo(last) + last.Width + endOffset, startPosition.y);

				render(owner, s, e, i, count);
			}
		}

		/// <summary>
		/// Adds room to the left of everything, braces go into it. The barlines, the header and the
		/// columns move right by value.
		/// </summary>
		public void AddLeftMargin(float value)
		{
			leftMargin += value;
			if (leftBarline != null)
				leftBarline.Position.x += value;
			MoveContent(value);
			Width += value;
		}

		/// <summary>
		/// Adds room between the left barline and the header and columns, which move right by
		/// value (a negative value takes room back).
		/// </summary>
		public void AddLeftPadding(float value)
		{
			leftPadding += value;
			MoveContent(value);
			Width += value;
		}

		/// <summary>
		/// Called for every measure once all measures exist: arpeggios, the footer with the next
		/// measure's changes and the barlines, then the bounds.
		/// </summary>
		public void After1()
		{
			var musicFont = ScoreView.MusicFont;

			// The footer shows the next measure's clef before the barline and its key and time
			// after it, so the part before the barline is made room for first.
			if (NextMeasureView != null && NextMeasureView.MeasureData.Header.HasAnything)
			{
				var footerView = new MeasureFooterView(this, musicFont, NextMeasureView.MeasureData.Header);
				if (footerView.Size.x > 0)
				{
					footer = footerView;
					Width += footer.Size.x - footer.BarlineOffset;
				}
			}

			var barlineX = Width;
			BarlinesRenderer.Render(this, musicFont, Staves, PrevMeasureView == null);

			if (footer != null)
			{
				footer.Position.x = barlineX - (footer.Size.x - footer.BarlineOffset);
				footer.MoveRights(Width - barlineX);
				VectorCanvas.Add(footer);
				Width += footer.BarlineOffset;
			}

			UpdateBounds();
		}

		/// <summary>
		/// Called after layout: the staff lines, drawn under everything across the final width.
		/// </summary>
		public void After2()
		{
			var musicFont = ScoreView.MusicFont;
			for (var i = Staves.Count - 1; i >= 0; i--)
			{
				var staff = Staves[i];
				var staffView = new StaffView(musicFont, leftMargin, Width - leftMargin, staff.SpaceHeight, staff.Lines);
				staffView.Position.y = staff.Top;
				VectorCanvas.Insert(0, staffView);
			}

			UpdateBounds();
		}

		/// <summary>
		/// Makes the measure the first of a system: it gets the header (clefs, keys and any time
		/// signature), the braces of the staff groups and a barline over all staves.
		/// </summary>
		public void ConvertToSystemStart()
		{
			if (isSystemStart)
				return;

			isSystemStart = true;
			var musicFont = ScoreView.MusicFont;

			// A system start does not share its barline with the previous measure.
			if (leftBarline != null)
				leftBarline.Position.x -= beforeMeasureGroupOffset;
			beforeMeasureGroupOffset = 0;

			if (Header == null)
			{
				var header = new MeasureHeaderView(this, musicFont, MeasureData.Header);
				if (header.Size.x > 0)
				{
					Header = header;
					Header.Position.x = leftMargin + leftPadding + musicFont.SpaceHeight * 0.5f;
					VectorCanvas.Add(Header);

					// Only what comes after the header moves.
					var room = Header.Size.x + musicFont.SpaceHeight;
					Header.Position.x -= room;
					MoveContent(room);
					Width += room;
				}
			}

			BracesRenderer.Render(this, musicFont, Staves);
			BarlinesRenderer.ConvertToSystemStart(this, musicFont, Staves);
			UpdateBounds();
		}

		/// <summary>
		/// Adds the arpeggio of a notehead whose note asks for one.
		/// </summary>
		public void CreateArpeggiateIfNeeded(NoteheadView noteheadView)
		{
			foreach (var notations in noteheadView.Note.Notations)
			{
				if (notations.Values == null)
					continue;

				foreach (var arpeggiate in notations.Values.OfType<Arpeggiate>())
					arpeggiateRenderer.Add(noteheadView, arpeggiate);
			}
		}

		/// <summary>
		/// How far right the other measure's left edge is from this one's (in one system).
		/// </summary>
		public float DistanceTo(MeasureView measureView)
		{
			return measureView.RectTransform.anchoredPosition.x - RectTransform.anchoredPosition.x;
		}

		/// <summary>
		/// The clef of a staff (index over all staves) at a tick of this measure.
		/// </summary>
		public Clef GetClef(int globalStaff, int tick)
		{
			return MeasureData.ScoreData.Clefs.Get(MeasureData.Index, globalStaff, tick);
		}

		/// <summary>
		/// The clef of a staff of a part (0-based within the part) at a tick of this measure.
		/// </summary>
		public Clef GetClef(int part, int localStaff, int tick)
		{
			return GetClef(Staves.GetIndex(part, localStaff), tick);
		}

		public int GetFifths(int staff)
		{
			return MeasureData.ScoreData.Keys.Get(MeasureData.Index, staff);
		}

		public int GetTranspose(int staff)
		{
			return MeasureData.ScoreData.Transposes.Get(MeasureData.Index, staff);
		}

		/// <summary>
		/// Widens (or narrows) the measure by value: the columns spread out in proportion to the
		/// room they had, and the right barline and footer move to the new edge.
		/// </summary>
		public void Grow(float value)
		{
			if (Columns.Count > 0)
			{
				var start = Columns[0].Position.x;
				var end = GetContentEnd();
				var length = end - start;
				if (length > 0)
				{
					var factor = (length + value) / length;
					foreach (var column in Columns)
						column.Position.x = start + (column.Position.x - start) * factor;
				}
			}

			if (footer != null)
				footer.Position.x += value;
			if (rightBarline != null)
				rightBarline.Position.x += value;
			Width += value;
		}

		/// <summary>
		/// Moves what stands before the columns, the left barline, by value. The previous measure
		/// calls it with minus the width of its right barline, so that a barline of this measure
		/// (a start repeat) is drawn over that one instead of beside it.
		/// </summary>
		public void MoveBeforeMeasureGroup(float value)
		{
			beforeMeasureGroupOffset += value;
			if (leftBarline != null)
				leftBarline.Position.x += value;
		}

		/// <summary>
		/// Moves a column and every column after it right by value, and widens the measure.
		/// </summary>
		public void MoveColumnsForward(MeasureColumnView column, float value)
		{
			var index = Columns.IndexOf(column);
			if (index < 0)
				return;

			for (var i = index; i < Columns.Count; i++)
				Columns[i].Position.x += value;

			if (footer != null)
				footer.Position.x += value;
			if (rightBarline != null)
				rightBarline.Position.x += value;
			Width += value;
		}

		public void UpdateBounds()
		{
			foreach (var column in Columns)
				column.UpdateBounds();

			Height = Staves.Count > 0 ? Staves[Staves.Count - 1].Bottom : 0f;

			var top = 0f;
			var bottom = Height;
			foreach (var item in VectorCanvas.Items)
			{
				var group = item as VectorGroup;
				if (group != null)
					group.SizeToFit();

				var line = item as VectorLine;
				if (line != null)
					line.SizeToFit();

				if (item.Size == Vector2.zero)
					continue;

				top = Mathf.Min(top, item.Top);
				bottom = Mathf.Max(bottom, item.Bottom);
			}

			Top = top;
			Bottom = bottom;
			UpdateRectSize();
		}

		/// <summary>
		/// Notes how far right drawing reaches, in this measure's coordinates.
		/// </summary>
		public void UpdateExtraWidth(float x)
		{
			ExtraWidth = Mathf.Max(ExtraWidth, x - Width);
		}

		/// <summary>
		/// Turns a MusicXML harmony into a chord symbol: root, kind, degrees and bass, as "C",
		/// "F#m7", "Bbmaj7/D" or "G7(b9)". A harmony without a root (N.C.) gives the kind's text.
		/// </summary>
		private static string GetHarmonyText(Harmony harmony)
		{
			string text;
			switch (harmony.Kind.Value)
			{
				case KindValue.major: text = ""; break;
				case KindValue.minor: text = "m"; break;
				case KindValue.augmented: text = "+"; break;
				case KindValue.diminished: text = "dim"; break;
				case KindValue.dominant: text = "7"; break;
				case KindValue.majorSeventh: text = "maj7"; break;
				case KindValue.minorSeventh: text = "m7"; break;
				case KindValue.diminishedSeventh: text = "dim7"; break;
				case KindValue.augmentedSeventh: text = "+7"; break;
				case KindValue.halfDiminished: text = "m7b5"; break;
				case KindValue.majorMinor: text = "m(maj7)"; break;
				case KindValue.majorSixth: text = "6"; break;
				case KindValue.minorSixth: text = "m6"; break;
				case KindValue.dominantNinth: text = "9"; break;
				case KindValue.majorNinth: text = "maj9"; break;
				case KindValue.minorNinth: text = "m9"; break;
				case KindValue.dominant11th: text = "11"; break;
				case KindValue.major11th: text = "maj11"; break;
				case KindValue.minor11th: text = "m11"; break;
				case KindValue.dominant13th: text = "13"; break;
				case KindValue.major13th: text = "maj13"; break;
				case KindValue.minor13th: text = "m13"; break;
				case KindValue.suspendedSecond: text = "sus2"; break;
				case KindValue.suspendedFourth: text = "sus4"; break;
				case KindValue.power: text = "5"; break;
				case KindValue.none: text = "N.C."; break;
				default: text = ""; break;
			}

			if (harmony.Root == null)
				return text;

			text = harmony.Root.RootStep + GetAlterText(harmony.Root.RootAlter) + text;

			if (harmony.Degrees != null)
			{
				foreach (var degree in harmony.Degrees)
				{
					var value = GetAlterText(degree.DegreeAlter) + degree.DegreeValue;
					switch (degree.DegreeType)
					{
						case DegreeTypeValue.add: text += "(add" + value + ")"; break;
						case DegreeTypeValue.alter: text += "(" + value + ")"; break;
						case DegreeTypeValue.subtract: text += "(no" + degree.DegreeValue + ")"; break;
					}
				}
			}

			if (harmony.Bass != null)
				text += "/" + harmony.Bass.BassStep + GetAlterText(harmony.Bass.BassAlter);

			return text;
		}

		private static string GetAlterText(int alter)
		{
			if (alter > 0)
				return new string('#', alter);
			if (alter < 0)
				return new string('b', -alter);
			return "";
		}

		/// <summary>
		/// The metronome mark as "beat = tempo", the beat as the letter of a note-value font (q for
		/// a quarter) with a point for each dot, as in "q. = 60".
		/// </summary>
		private static string GetMetronomeMark(Metronome metronome)
		{
			if (metronome.BeatUnit == null || metronome.PerMinute == null)
				return null;

			string beat;
			switch (metronome.BeatUnit.Value)
			{
				case NoteTypeValue.whole: beat = "w"; break;
				case NoteTypeValue.half: beat = "h"; break;
				case NoteTypeValue.quarter: beat = "q"; break;
				case NoteTypeValue.eighth: beat = "e"; break;
				case NoteTypeValue._16th: beat = "s"; break;
				default: return null;
			}

			if (metronome.BeatUnitDot != null)
				beat += new string('.', metronome.BeatUnitDot.Length);

			return beat + " = " + metronome.PerMinute.Value.Trim();
		}

		private void AddClefChange(Attributes attributes, int tick, int part)
		{
			var musicFont = ScoreView.MusicFont;
			foreach (var clef in attributes.Clefs)
			{
				var staffIndex = GetStaffIndex(part, clef.Number);
				// The clef goes before the notes that follow it; one at the end of the measure is
				// shown by the footer instead.
				var column = FindColumn(tick, false);
				if (column == null)
					continue;

				var staff = Staves[staffIndex];
				var clefView = new ClefView(musicFont, clef.Sign, staff.Lines, clef.ClefOctaveChange ?? 0, true);
				clefView.UpdatePosition(clef.Sign, staff, clef.LineOrDefault());
				column.AddClef(clefView, staffIndex);
			}
		}

		private void AddDirection(Direction direction, int tick, int part)
		{
			var staffIndex = GetStaffIndex(part, direction.Staff);
			var column = FindColumn(tick, true);
			var directions = ScoreView.DirectionsRenderer;

			foreach (var directionType in direction.DirectionTypes)
			{
				var formattedText = directionType as FormattedText;
				if (formattedText != null)
					directions.Add(direction, formattedText, column, staffIndex);

				var formattedTexts = directionType as List<FormattedText>;
				if (formattedTexts != null)
				{
					foreach (var text in formattedTexts)
						directions.Add(direction, text, column, staffIndex);
				}

				var dynamicsList = directionType as Dynamics[];
				if (dynamicsList != null)
				{
					// The markings of one dynamics element make one text, "sf" and "p" give "sfp".
					foreach (var dynamics in dynamicsList)
						directions.Add(direction, dynamics, string.Concat(dynamics.Values), column, staffIndex);
				}

				var metronome = directionType as Metronome;
				if (metronome != null && ScoreView.MetronomeMark == null)
					ScoreView.MetronomeMark = GetMetronomeMark(metronome);

				var pedal = directionType as Pedal;
				if (pedal != null)
					directions.Add(direction, pedal, column, staffIndex);

				var octaveShift = directionType as OctaveShift;
				if (octaveShift != null)
					ScoreView.OctaveShiftsRenderer.Add(direction, octaveShift, column, staffIndex);

				var wedge = directionType as Wedge;
				if (wedge != null)
					directions.AddIfNeeded(direction, wedge, null, column, staffIndex);

				var otherDirection = directionType as OtherDirection;
				if (otherDirection != null)
					directions.Add(direction, otherDirection, column, staffIndex);
			}
		}

		/// <summary>
		/// Builds the note views column by column, then everything that stands at a column
		/// (directions, chord symbols, clef changes), finishes the notes and lays the columns out.
		/// </summary>
		private void Build(MusicFont musicFont)
		{
			// A chord note joins the note before it in its part.
			var lastNoteViews = new Dictionary<int, NoteView>();
			foreach (var element in MeasureData.Elements)
			{
				var direction = element.Object as Direction;
				if (direction != null)
				{
					// Octave shifts change where the following notes are written, so they are
					// taken in document order with the notes.
					foreach (var octaveShift in direction.DirectionTypes.OfType<OctaveShift>())
						ScoreView.OctaveShiftsRenderer.AddOrRemoveCurrentShift(direction, octaveShift, GetStaffIndex(element.Part, direction.Staff));
					continue;
				}

				var note = element.Object as Note;
				if (note == null)
					continue;

				NoteView chordNoteView;
				if (note.Chord && lastNoteViews.TryGetValue(element.Part, out chordNoteView))
				{
					chordNoteView.AddNoteToChord(note);
					continue;
				}

				var column = GetOrCreateColumn(element.Tick);
				var noteView = new NoteView(this, column, musicFont, note, element.Tick, element.Part);
				column.Add(noteView);
				lastNoteViews[element.Part] = noteView;
			}

			foreach (var element in MeasureData.Elements)
			{
				var direction = element.Object as Direction;
				if (direction != null)
					AddDirection(direction, element.Tick, element.Part);

				var harmony = element.Object as Harmony;
				if (harmony != null)
					FindColumn(element.Tick, true).AddHarmony(GetHarmonyText(harmony), GetStaffIndex(element.Part, harmony.Staff));

				var attributes = element.Object as Attributes;
				if (attributes != null && attributes.Clefs != null && element.Tick > 0)
					AddClefChange(attributes, element.Tick, element.Part);
			}

			foreach (var column in Columns)
			{
				foreach (var noteView in column.Notes.Concat(column.GraceNotes))
					noteView.UpdateAfterMeasureLoaded();
			}

			for (var i = 0; i < Columns.Count; i++)
			{
				Columns[i].CalculateLinks(Columns, i);
				Columns[i].FixAccidentals();
				Columns[i].After(musicFont);
			}

			arpeggiateRenderer.Render(musicFont);

			LayoutColumns(musicFont);

			foreach (var column in Columns)
				VectorCanvas.Add(column);
		}

		/// <summary>
		/// The column at the tick or the first one after it; with none after it, the last column
		/// when lastIfNone is set (a new one when the measure has none), else null.
		/// </summary>
		private MeasureColumnView FindColumn(int tick, bool lastIfNone)
		{
			foreach (var column in Columns)
			{
				if (column.Tick >= tick)
					return column;
			}

			if (!lastIfNone)
				return null;

			return Columns.Count > 0 ? Columns[Columns.Count - 1] : GetOrCreateColumn(tick);
		}

		private float GetContentEnd()
		{
			return rightBarline != null ? rightBarline.Position.x : Width;
		}

		private float GetFirstColumnX()
		{
			return Columns.Count > 0 ? Columns[0].Position.x : leftMargin + leftPadding;
		}

		private MeasureColumnView GetOrCreateColumn(int tick)
		{
			bool exists;
			var index = Columns.IndexForSortedInsert(tick, out exists);
			if (exists)
				return Columns[index];

			var column = new MeasureColumnView
			{
				MeasureView = this,
				Tick = tick
			};
			Columns.Insert(index, column);
			return column;
		}

		private int GetStaffIndex(int part, int? staffNumber)
		{
			return Staves.GetIndex(part, (staffNumber ?? 1) - 1);
		}

		/// <summary>
		/// Places the columns from the left: each takes the room of its shortest note (less when
		/// another voice moves on sooner), but never less than its own width.
		/// </summary>
		private void LayoutColumns(MusicFont musicFont)
		{
			var spaceHeight = musicFont.SpaceHeight;
			var gap = spaceHeight * 0.5f;
			var x = leftMargin + leftPadding + spaceHeight;
			MeasureColumnView previous = null;

			for (var i = 0; i < Columns.Count; i++)
			{
				var column = Columns[i];
				column.SizeToFit();

				var position = x + column.LeftWidth;
				if (previous != null)
					position = Mathf.Max(position, previous.Position.x + previous.RightWidth + gap + column.LeftWidth);
				column.Position.x = position;

				var advance = column.Advance * spaceHeight;
				if (i < Columns.Count - 1)
				{
					var shortest = column.Notes.Where(n => n.Note.Duration > 0).Select(n => n.Note.Duration.Value).DefaultIfEmpty(0).Min();
					var ticks = Columns[i + 1].Tick - column.Tick;
					if (shortest > 0 && ticks < shortest)
						advance *= Mathf.Max(0.5f, ticks / (float)shortest);
				}

				x = position + advance;
				previous = column;
			}

			var end = previous != null ? Mathf.Max(x, previous.Position.x + previous.RightWidth + gap) : x + spaceHeight * 3f;
			rightMargin = previous != null ? end - previous.Right : end - leftMargin;
			Width = end;
		}

		/// <summary>
		/// Moves the header, the columns, the footer and the right barline.
		/// </summary>
		private void MoveContent(float value)
		{
			if (Header != null)
				Header.Position.x += value;
			foreach (var column in Columns)
				column.Position.x += value;
			if (footer != null)
				footer.Position.x += value;
			if (rightBarline != null)
				rightBarline.Position.x += value;
		}

		private void UpdateRectSize()
		{
			if (RectTransform != null)
				RectTransform.sizeDelta = new Vector2(width, Height);
		}
	}
}
