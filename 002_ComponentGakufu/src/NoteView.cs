/*
 * Builds the drawable view of one note, rest or chord in a measure column. The constructor reads
 * the MusicXML note to set type, voice, scale and stem intent, creates the first notehead, and
 * registers with the score's tuplet, beam and tremolo renderers. Each further chord member comes
 * in through AddNoteToChord, which creates a notehead that queues accidental, dot and articulation
 * requests and registers with the tie, slur, slide and bend renderers. After the measure is
 * loaded, UpdateAfterMeasureLoaded must run so heads are sorted, tab strings settled, the stem
 * built, collisions offset, and dots and articulations laid out, in that order. Y grows downward,
 * so an up stem (direction 1) ends at a smaller y.
 */
using System;
using System.Collections.Generic;
using Component_MusicXml;
using Component_Vector;
using UnityEngine;

namespace Component_Gakufu {
	public class NoteView : VectorGroup {
		
		public readonly List<AccidentalView> accidentals;
		public readonly MeasureColumnView Column;
		public readonly NoteheadView FirstNotehead;
		public readonly bool IsCue;
		public readonly bool IsGrace;

		public readonly bool IsSlashedGrace;

		public readonly int Voice;

		public float? DefaultX;
		
		public bool HasClusters;

		public Note Note;

		public bool ParenthesesRequest;
		
		public MeasureColumnStaffView StaffView;
		
		/// <summary>
		/// Notehead waiting for a stem whose direction FixStem decides later. It is set only when
		/// the note has no stem element, is not a rest and its type has a stem.
		/// </summary>
		public NoteheadView stemRequest;

		/// <summary>
		/// Written by the tremolo renderer in the constructor. CalculateDefaultStemEnd counts it
		/// like flags when lengthening a default stem.
		/// </summary>
		public int TremoloCount;
		readonly List<DotRequest> dotRequests;

		readonly List<AugmentationDotView> dots;

		readonly List<NoteheadView> noteheads;

		List<Articulations> articulationRequests;

		/// <summary>
		/// Direction used while there is no stem. It stays -1 (down) until
		/// CalculateDefaultDirection runs in FixStem.
		/// </summary>
		int defaultDirection;

		/// <summary>
		/// Four colors, matching the 1..4 range that Voice is clamped to.
		/// </summary>
		public static Color[]
			VoiceColors = {UnityEngine.Color.blue,UnityEngine.Color.green, UnityEngine.Color.yellow, UnityEngine.Color.magenta};




		public NoteView(MeasureView measureView, MeasureColumnView column, MusicFont musicFont, Note note, int tick, int part) {
			accidentals = new List<AccidentalView>();
			dotRequests = new List<DotRequest>();
			dots = new List<AugmentationDotView>();
			noteheads = new List<NoteheadView>();

			defaultDirection = -1;


			MeasureView = measureView;
			Column = column;
			MusicFont = musicFont;

			Note = note;

			Tick = tick;

			Part = part;
			
			NoteType = note.Type != null ? note.Type.Value : NoteTypeValue.Unspecified;

			// A whole-measure rest, or a rest with no type, gets type 128th. CreateNotehead then
			// raises such rests one line on multi-line staves.
			if (note.Rest != null) {
				IsRest = true;

				if (note.Rest.Measure == YesNo.Yes) {
					NoteType = NoteTypeValue.HundredTwenty_Eighth;
				} else if (note.Type == null) {
					NoteType = NoteTypeValue.HundredTwenty_Eighth;
				}
			}
			
			IsGrace = note.Grace != null;
			
			IsSlashedGrace = note.Grace != null && note.Grace.Slash.HasValue && note.Grace.Slash.Value == YesNo.Yes;

			IsUnpitched = note.Unpitched != null;

			IsCue = note.Cue;

			Dots = note.Dots != null ? note.Dots.Length : 0;

			Flags = NoteTypeExtensions.GetFlagCount(NoteType);

			// IsGrace and IsCue are set above because ScaleModifier reads them. A grace note
			// therefore advances two thirds as far as a normal one.
			Advance = NoteTypeExtensions.GetAdvance(NoteType, Dots > 0) * ScaleModifier;

			// A missing or non-numeric voice becomes 1, and any number is clamped to 1..4, so "7"
			// gives 4 and "0" gives 1. Voice must be set before CreateNotehead, which uses it to
			// look up the octave shift.
			if (Note.Voice == null || !int.TryParse(Note.Voice, out Voice)) {
				Voice = 1;
			}
			
			Voice = Mathf.Clamp(Voice, 1, 4);

			FirstNotehead = CreateNotehead(note);
			
			// An explicit stem other than none is built now, with Up as 1 and any other value as
			// -1. With no stem element the stem is deferred through stemRequest, so FixStem can
			// choose a direction from all the chord's heads.
			if (note.Stem != null && note.Stem.Value != StemValue.None) {
				var stemDirection = note.Stem.Value == StemValue.Up ? 1 : -1;

				Stem = new StemView(this, FirstNotehead, stemDirection, Flags);
			} else if (note.Stem == null && !IsRest && NoteType.HasStem()) {
				stemRequest = FirstNotehead;
			}
			
			MeasureView.ScoreView.TupletsRenderer.Add(note, FirstNotehead);
			
			MeasureView.ScoreView.BeamsRenderer.Add(note, this);
			
			MeasureView.ScoreView.TremolosRenderer.Add(this, out TremoloCount);



			InitializeNoteViewGuitar(note);
		}
		
		

		public Vector2 GlobalPosition => Position + Column.Position;

		public int GlobalStaffIndex => FirstNotehead.StaffIndex;
		
		public float Advance { get; private set; }

		public bool Beamed { get; set; }

		/// <summary>
		/// Valid only after SortNoteheads. Heads are ordered by descending y, so index 0 is the
		/// lowest head and the last index the highest.
		/// </summary>
		public float BottomNoteLine => noteheads[0].Line;

		public float BottomWithoutStem => noteheads[0].Bottom;

		/// <summary>
		/// Below a down stem the stem tip is the lowest point; otherwise it is the lowest head's
		/// bottom.
		/// </summary>
		public float BottomWithStem => Stem != null && Stem.Direction == -1 ? Stem.EndY : BottomWithoutStem;

		public int Direction => Stem != null ? Stem.Direction : defaultDirection;

		public int Dots { get; private set; }

		public int Flags { get; private set; }

		public bool HasFlag => Stem != null && Flags >= 1 && !Beamed;

		public bool IsRest { get; private set; }

		public bool IsTab { get; set; }

		public bool IsUnpitched { get; set; }

		public MeasureView MeasureView { get; private set; }

		public float MinPadding { get; set; }

		public MusicFont MusicFont { get; private set; }

		public List<NoteheadView> Noteheads => noteheads;

		public float NoteheadWidth => noteheads[0].Size.x;

		public NoteTypeValue NoteType { get; private set; }

		public int Part { get; private set; }

		/// <summary>
		/// Grace is checked before cue, so a grace cue note scales by 2/3, not 0.7.
		/// </summary>
		public float ScaleModifier => IsGrace ? 2f / 3f : (IsCue ? 0.7f : 1f);

		public StaffData Staff => FirstNotehead.Staff;

		public StemView Stem { get; private set; }

		public Vector2 StemEnd => Stem == null ? CalculateDefaultStemEnd() : Stem.End;

		public int Tick { get; private set; }

		public float TopNoteLine => noteheads[noteheads.Count - 1].Line;

		public float TopWithoutStem => noteheads[noteheads.Count - 1].Top;

		public float TopWithStem => Stem != null && Stem.Direction == 1 ? Stem.EndY : TopWithoutStem;
		
		/// <summary>
		/// One deferred dot request per dotted notehead, resolved in CreateDots once every head's
		/// position is known.
		/// </summary>
		struct DotRequest {
			public Note note;
			public NoteheadView notehead;
			public bool rest;
			public int flagCount;
		}

		/// <summary>
		/// Per-string bucket for FixTab: StringIndex i stands for string number i+1, and Tuning
		/// holds that string's note number.
		/// </summary>
		struct FixTabHelper {
			public List<NoteheadView> Noteheads;
			public int StringIndex;
			public int Tuning;
		}

		/// <summary>
		/// Re-places a note whose fret became negative after transposition, choosing the string
		/// that gives the smallest non-negative fret. With no tunings, it marks the note invalid on
		/// string 1 at fret 0. Slash noteheads keep the values passed in.
		/// </summary>
		void FixNegativeFrets(Note note, int extraTranspose, ref int guitarString, ref int guitarFret, out bool invalidNote) {
			invalidNote = false;

			var staffIndex = MeasureView.Staves.GetIndex(Part, note.StaffOrDefault());

			var tunings = MeasureView.ScoreView.ScoreData.Tunings.GetTunings(staffIndex);

			if (tunings == null || tunings.Length == 0) {
				invalidNote = true;
				guitarFret = 0;
				guitarString = 1;
				return;
			}

			if (note.Notehead != null && note.Notehead.Value == NoteheadValue.Slash) {
				return;
			}

			var noteNumber = note.Pitch.ToNoteNumber() + extraTranspose + MeasureView.ScoreView.Transpose;

			guitarString = -1;
			guitarFret = 0;
			int minFret = int.MaxValue;

			// Example: with tuning numbers 40,45,50,55,59,64 and note 52, the frets are 12,7,2 and
			// then negative. The minimum 2 is at i=2, giving string 6-2=4. On equal frets the
			// lower index wins because of >=.
			for (var i = 0; i < tunings.Length; i++) {
				var tuning = tunings[i];

				var tuningNumber = tuning.ToNoteNumber();

				var fret = noteNumber - tuningNumber;

				if (fret < 0 || fret >= minFret) {
					continue;
				}

				minFret = fret;

				guitarFret = fret;
				guitarString = tunings.Length - i;
			}

			// No string can reach the note, so it is flagged invalid and parked on string 1 at
			// fret 0.
			if (guitarString == -1) {
				invalidNote = true;
				guitarString = 1;
				guitarFret = 0;
			}
		}

		/// <summary>
		/// On a tab staff, a string may carry only one chord note. Extra notes move to the next
		/// lower-tuned string, their fret raised by the tuning gap to keep the pitch. Invalid notes
		/// or notes on out-of-range strings are left out and their frets hidden.
		/// </summary>
		void FixTab(List<NoteheadView> noteheads) {
			if (!IsTab) {
				return;
			}

			var staffIndex = MeasureView.Staves.GetIndex(Part, Note.StaffOrDefault());

			var tunings = MeasureView.ScoreView.ScoreData.Tunings.GetTunings(staffIndex);

			if (tunings == null || tunings.Length == 0) {
				return;
			}

			var fixTabHelpers = new FixTabHelper[tunings.Length];

			// Tuning index len-1-i maps to string i+1, matching the string = tunings.Length - i
			// numbering in FixNegativeFrets.
			for (var i = 0; i < tunings.Length; i++) {
				fixTabHelpers[i].Noteheads = new List<NoteheadView>();
				fixTabHelpers[i].StringIndex = i;
				fixTabHelpers[i].Tuning = tunings[tunings.Length - i - 1].ToNoteNumber();
			}

			foreach (var notehead in noteheads) {
				var noteIndex = notehead.GuitarString - 1;

				if (noteIndex < 0 || noteIndex >= fixTabHelpers.Length || notehead.InvalidNote) {
					continue;
				}

				fixTabHelpers[noteIndex].Noteheads.Add(notehead);
			}

			// Highest-tuned string first, so a displaced note lands on the following bucket and is
			// checked again on that bucket's turn.
			Array.Sort(fixTabHelpers, (a, b) => b.Tuning.CompareTo(a.Tuning));

			var redoPositions = new HashSet<NoteheadView>();

			for (var i = 0; i < fixTabHelpers.Length; i++) {
				// ftb is a copy of the struct, but its Noteheads list is shared by reference, so
				// sorting and removing here change the array entry's list.
				NoteView.FixTabHelper ftb = fixTabHelpers[i];

				ftb.Noteheads.Sort((a, b) => a.GuitarFret.CompareTo(b.GuitarFret));

				// The lowest-tuned string has nowhere to pass notes on, so every head but the
				// highest fret has its fret hidden.
				if (i == fixTabHelpers.Length - 1) {
					while (ftb.Noteheads.Count > 1) {
						ftb.Noteheads[0].HideFret();
						ftb.Noteheads.RemoveAt(0);
					}

					continue;
				}

				// The lowest fret moves each time. Example: going from a string tuned 64 to one
				// tuned 59 turns fret 2 into fret 7.
				while (ftb.Noteheads.Count > 1) {
					var notehead = ftb.Noteheads[0];

					var tuning = ftb.Tuning;
					var nextTuning = fixTabHelpers[i + 1].Tuning;

					notehead.GuitarFret += tuning - nextTuning;
					notehead.GuitarString = fixTabHelpers[i + 1].StringIndex + 1;

					ftb.Noteheads.Remove(notehead);

					fixTabHelpers[i + 1].Noteheads.Add(notehead);

					redoPositions.Add(notehead);
				}
			}

			foreach (var notehead in redoPositions) {
				notehead.UpdateFretPosition(tunings.Length);
			}

			foreach (var notehead in noteheads) {
				if (notehead.InvalidNote) {
					notehead.HideFret();
				}
			}
		}

		void InitializeNoteViewGuitar(Note note) {
			DefaultX = note.Position.DefaultX;
		}

		public void AddNoteToChord(Note note) {
			CreateNotehead(note);
		}

		public void AfterStaffViewAssign() {
			MeasureView.ScoreView.LyricsRenderer.AddIfNeeded(MusicFont, Note, this);
			
			MeasureView.ScoreView.OrnamentsRenderer.AddIfNeeded(Note, this);
		}

		public void ChangeColor(Color32? color) {
			foreach (var notehead in Noteheads) {
				notehead.ChangeColor(color);
			}
		}

		/// <summary>
		/// Gives a stemless note an invisible stem with no flags and the default length, so StemEnd
		/// and the top and bottom values read a real stem. Returns at once if a stem exists.
		/// </summary>
		public void CreateFakeStem(int direction) {
			if (Stem != null) {
				return;
			}

			Stem = new StemView(this, FirstNotehead, direction, 0) {
				line = {
					Visible = false
				}
			};

			Stem.CalculateDefaultLength(noteheads);
		}

		public void RemoveAccidental(AccidentalView accidental) {
			accidentals.Remove(accidental);
			Items.Remove(accidental);
		}

		/// <summary>
		/// Only takes the dots out of Items; the dots list keeps its entries.
		/// </summary>
		public void RemoveDots() {
			if (dots.Count == 0) {
				return;
			}

			foreach (var dot in dots) {
				Items.Remove(dot);
			}
		}

		/// <summary>
		/// The order matters. Sorting comes first because top and bottom lookups and collision
		/// passes rely on it. The stem must exist before collisions read Direction. Dots read
		/// notehead edges after shifting and, on tab, the stem. Articulations need the final stem
		/// length.
		/// </summary>
		public void UpdateAfterMeasureLoaded() {
			SortNoteheads();
			FixTab(noteheads);
			FixStem();
			FixNoteheadCollisions();
			DetectClusters();
			CreateDots();
			FakeArticulationRequests(FirstNotehead.Note);
			CreateArticulations();
		}

		void CalculateDefaultDirection() {
			float furthest = float.MinValue;

			var furthestLine = 3f;

			foreach (var notehead in noteheads) {
				var line = notehead.Line;

				var distanceFromMiddle = Mathf.Abs(line - 3f);

				if (distanceFromMiddle > furthest) {
					furthest = distanceFromMiddle;
					furthestLine = line;
				}
			}

			defaultDirection = furthestLine >= 2.9f ? -1 : 1;
		}

		/// <summary>
		/// Stem tip while there is no stem: 3.5 spaces from the outer head, plus half a space per
		/// flag or tremolo beyond two. For example, 4 flags give 4.5 spaces.
		/// </summary>
		Vector2 CalculateDefaultStemEnd() {
			var x = FirstNotehead.Size.x * 0.5f;

			var notehead = Direction == 1 ? noteheads[noteheads.Count - 1] : noteheads[0];

			var length = 3.5f;

			var actualFlags = Mathf.Max(TremoloCount, Flags);

			if (actualFlags > 2) {
				length += (actualFlags - 2) * 0.5f;
			}

			var y = Direction == 1
				? notehead.Position.y - length * MusicFont.SpaceHeight
				: notehead.Position.y + length * MusicFont.SpaceHeight;

			return new Vector2(x, y);
		}

		void CreateAccidental(Note note, NoteheadView notehead) {
			if (notehead.NoteView.IsTab) {
				return;
			}

			if (note.Accidental == null) {
				return;
			}

			AccidentalView av;

			// A transposed head takes its accidental from the transposed alter, with no
			// parentheses. Otherwise it takes the note's own accidental and parentheses flag. Only
			// y is set here.
			if (notehead.TransposedPitch != null) {
				av = new AccidentalView(MusicFont, notehead.TransposedPitch.Alter, notehead.NoteView.ScaleModifier);
			} else {
				av = new AccidentalView(MusicFont, note.Accidental.Value,
				                        note.Accidental.Parentheses == YesNo.Yes, notehead.NoteView.ScaleModifier);
			}

			av.Position.y = notehead.Position.y;

			av.Notehead = notehead;

			Items.Add(av);

			accidentals.Add(av);
		}
		
		void CreateArticulations() {
			if (articulationRequests == null || articulationRequests.Count == 0) {
				return;
			}
			
			var direction = Direction;

			// Voices 2 and 4 are drawn upside down. Without a stem, their direction is flipped so
			// articulations land on the other side.
			var upsideDown = Voice == 2 || Voice == 4;

			if (upsideDown && Stem == null) {
				direction *= -1;
			}
			
			var ahead = new List<ArticulationView>();

			var uppers = new List<ArticulationView>();

			var downers = new List<ArticulationView>();

			foreach (var request in articulationRequests) {
				foreach (var o in request.Values) {
					string name = null;
					AboveBelow? ab = null;

					if (o is EmptyPlacement empty) {
						name = empty.ElementName;
						ab = empty.Placement;
					}

					if (o is PlacementText pto) {
						name = pto.Value;
						ab = pto.Placement;
					}

					if (name != null) {
						// By default an articulation sits opposite the stem. An explicit placement
						// overrides this, and Create may change it further through ref.
						var articulationDirection = -direction;

						if (ab != null) {
							articulationDirection = ab.Value == AboveBelow.Above ? 1 : -1;
						}

						var articulationViews =
							ArticulationView.Create(MusicFont, name, ref articulationDirection, ScaleModifier,
							                        upsideDown);

						if (articulationViews != null) {
							
							foreach (var articulationView in articulationViews) {
								// Breath marks and caesuras are kept apart and placed to the right
								// at staff top by PositionArticulationsAhead.
								if (name == "breath-mark" || name == "caesura") {
									ahead.Add(articulationView);
								} else if (articulationDirection == 1) {
									uppers.Add(articulationView);
								} else {
									downers.Add(articulationView);
								}

								Items.Add(articulationView);
							}

						}
					}
				}
			}

			PositionArticulations(1, uppers);

			PositionArticulations(-1, downers);

			PositionArticulationsAhead(ahead);
		}

		void CreateDots() {
			// Holds half-line slots already taken by a dot, so two chord notes never share a dot
			// position.
			var used = new HashSet<int>();
			
			//make sure response is in a consistent order
			dotRequests.Sort((a, b) => a.notehead.Position.y.CompareTo(b.notehead.Position.y));
			
			foreach (var request in dotRequests) {
				var dc = request.note.Dots.Length;

				if (dc <= 0) {
					continue;
				}

				var scale = request.notehead.NoteView.ScaleModifier;

				var position = request.notehead.Line;

				var yOff = 0f;

				// Rests with three or more flags move their dot one line up.
				if (request.rest && request.flagCount >= 3) {
					position += 1f;
					yOff = -MusicFont.SpaceHeight;
				}

				var asLine = (int) ((position - 1f) * 2f);

				var wasLine = asLine % 2 == 0;

				var newY = 0f;

				if (wasLine) {
					asLine++;

					if (used.Contains(asLine)) {
						
						asLine -= 2;

						if (used.Contains(asLine)) {
							continue;
						}

						newY = MusicFont.SpaceHeight * 0.5f;
					} else {
						newY = -MusicFont.SpaceHeight * 0.5f;
					}
				} else if (used.Contains(asLine)) {
					continue;
				}

				used.Add(asLine);

				var newDot = new AugmentationDotView(MusicFont, dc, scale) {
					Position = request.notehead.Position
				};

				newDot.Position.y += newY + yOff;

				Items.Add(newDot);

				dots.Add(newDot);

				// A tab note gets at most one dot.
				if (IsTab) {
					break;
				}
			}
			
			//find the max note x position
			var maxX = 0f;
			// All dots line up just right of the rightmost head, which may have been pushed right
			// by FixNoteheadCollisions.
			foreach (var notehead in noteheads) {
				if(notehead.Right > maxX){
					maxX = notehead.Right;
				}
			}

			var offsetX = MusicFont.SpaceHeight * 0.45f;

			foreach (var dot in dots) {
				// On tab the dot sits beside the stem's start instead, so a dotted tab note needs
				// a stem by this point.
				dot.Position.x = IsTab ? Stem.line.Start.x + offsetX : maxX + offsetX * dot.Scale;
				dot.Position.y = IsTab ? Stem.line.Start.y - offsetX * Direction : dot.Position.y;
			}
		}

		NoteheadView CreateNotehead(Note note) {
			var transpose = MeasureView.ScoreView.Transpose;

			var staffIndex = MeasureView.Staves.GetIndex(Part, note.StaffOrDefault());

			var staff = MeasureView.Staves[staffIndex];
			
			var lines = staff.Lines;

			// Octave shifts for this staff and voice add 12 per octave. This total is used for
			// pitch transposition and fret shifting; extraTranspose is the measure's own offset.
			transpose += MeasureView.ScoreView.OctaveShiftsRenderer.GetCurrentShift(staffIndex, Voice) * 12;

			var extraTranspose = MeasureView.GetTranspose(staffIndex);
			
			GetGuitarStringFret(note, transpose, extraTranspose, staff, out var guitarString, out var guitarFret, out var invalidNote);

			var notehead =
				IsTab ? new NoteheadView(MusicFont, this, note, staffIndex, guitarString, guitarFret, note.Notehead) :
				new NoteheadView(MusicFont, this, note, staffIndex, NoteType, IsRest, note.Notehead, ScaleModifier);

			notehead.InvalidNote = invalidNote;

			Items.Add(notehead);

			noteheads.Add(notehead);

			var clef = MeasureView.GetClef(notehead.StaffIndex, Tick);

			var line = 3f;

			// Rest line depends on the staff's line count. For 1 line: whole → 3,
			// 128th/quarter/half → 1, others → 2. For 2 lines: 128th/quarter → 1, others → 1.5.
			// For 3–4 lines → 2; otherwise → 3.
			if (IsRest) {
				if (lines == 1) {
					if (NoteType == NoteTypeValue.Whole) {
						line = 3f;
					} else if (NoteType != NoteTypeValue.HundredTwenty_Eighth && NoteType != NoteTypeValue.Quarter &&
					           NoteType != NoteTypeValue.Half) {
						line = 2f;
					} else {
						line = 1f;
					}
				} else if (lines == 2) {
					line = NoteType != NoteTypeValue.HundredTwenty_Eighth && NoteType != NoteTypeValue.Quarter
						       ? 1.5f
						       : 1f;
				} else if (lines == 3 || lines == 4) {
					line = 2f;
				} else {
					line = 3f;
				}

				if (NoteType == NoteTypeValue.HundredTwenty_Eighth) {
					if (lines != 1) {
						line += 1f;
					}
					
				}

			} else if (IsTab) {
				line = staff.Lines - guitarString + 1;
			} else if (note.Pitch != null) {
				var pitch = note.Pitch;

				var percussion = note.IsPercussive();

				var fifths = MeasureView.GetFifths(notehead.StaffIndex);

				// Percussion is never transposed. TransposedPitch is kept so CreateAccidental
				// shows the transposed alter.
				if (transpose != 0 && !percussion) {
					pitch = note.Pitch.Transpose(transpose, fifths);

					notehead.TransposedPitch = pitch;
				}

				line = pitch.ToLine(clef, false);

				var mode = MeasureView.ScoreView.Mode;

				if (!percussion && mode != ScoreViewMode.None) {
					string name = null;

					if (mode == ScoreViewMode.Western) {
						name = pitch.Step.ToString();

						// Alter values ±1 and ±2 get a suffix glyph; any other alter leaves the
						// bare step.
						if (pitch.Alter == 1) {
							name += "♯";
						}
						else if (pitch.Alter == -1) {
							name += "♭";
						}
						else if (pitch.Alter == 2) {
							name += "Ψ";
						}
						else if (pitch.Alter == -2) {
							name += "Π";
						}
					}
					else if (mode == ScoreViewMode.Indian) {
						name = IndianHelper.GetNoteName(pitch.ToNoteNumber(), fifths, transpose);
					}

					if (name != null) {
						notehead.AddNoteheadText(MusicFont, name);
					}
				}

			} else if (note.Unpitched != null) {
				line = note.Unpitched.ToLine(clef, false);
			}
			
			notehead.Line = line;

			notehead.Position.y = notehead.Staff.LineToY(line);

			CreateAccidental(note, notehead);

			// Always passes rest false and no flag count, so the raised-rest dot case in
			// CreateDots does not come from here.
			RequestCreateAugmentationDot(note, notehead, false, 0);

			RequestCreateArticulationsIfNeeded(note);
			
			MeasureView.ScoreView.TiesRenderer.AddIfNeeded(notehead);
			MeasureView.ScoreView.SlursRenderer.AddIfNeeded(notehead);
			MeasureView.CreateArpeggiateIfNeeded(notehead);
			MeasureView.ScoreView.CreateOrnamentIfNeeded(notehead);
			MeasureView.ScoreView.SlidesRenderer.AddIfNeeded(notehead);
			MeasureView.ScoreView.BendRenderer.AddIfNeeded(notehead);

			return notehead;
		}

		void DetectClusters() {
			if (noteheads.Count <= 1) {
				return;
			}

			var offset = MusicFont.SpaceHeight * 0.75f;

			for (var i = 0; i < noteheads.Count - 1; i++) {
				var a = noteheads[i];
				var b = noteheads[i + 1];

				// Neighbouring sorted heads less than 0.75 space apart, such as a second, are
				// flagged as a cluster on both heads.
				var cluster = Mathf.Abs(a.Position.y - b.Position.y) < offset;

				HasClusters |= cluster;

				a.IsCluster |= cluster;
				b.IsCluster |= cluster;
			}
		}

		/// <summary>
		/// Reads only the note passed in, which is the first head's note. Some technical marks and
		/// fermatas become articulation names, so they are positioned like articulations.
		/// </summary>
		void FakeArticulationRequests(Note note) {
			if (IsTab) {
				return;
			}
			
			foreach (var n in note.Notations) {
				foreach (var o in n.Values) {
					if (o is Technical technical) {
						foreach (var value in technical.Values) {
							if (!(value is EmptyPlacement ep)) {
								continue;
							}

							string name = null;

							// Only these technical marks become articulations; every other one is
							// skipped.
							switch (((Empty) ep).ElementName) {
								case "open-string":
									name = "open";
									break;

								case "stopped":
									name = "closed";
									break;

								case "snap-pizzicato":
								case "up-bow":
								case "down-bow":
									name = ((Empty) ep).ElementName;
									break;

								default: continue;
							}

							if (name != null) {
								var artic = new Articulations(new PlacementText(name));

								if (articulationRequests == null) {
									articulationRequests = new List<Articulations>();
								}

								articulationRequests.Add(artic);
							}
						}

					}

					if (o is Fermata f) {
						Articulations artic = null;

						// Any unlisted fermata shape falls back to the normal fermata.
						switch (f.Value) {
							case FermataShape.Normal:
								artic = new Articulations(new PlacementText("fermata-normal"));
								break;

							case FermataShape.Angled:
								artic = new Articulations(new PlacementText("fermata-angled"));
								break;

							case FermataShape.Square:
								artic = new Articulations(new PlacementText("fermata-square"));
								break;

							default:
								artic = new Articulations(new PlacementText("fermata-normal"));
								break;
						}
						
						if (articulationRequests == null) {
							articulationRequests = new List<Articulations>();
						}
						
						articulationRequests.Add(artic);
					}
				}
			}
		}

		/// <summary>
		/// With an up stem, each other head is moved by its width difference from the bottom head.
		/// For example, widths 20 and 16 shift the second head by +4.
		/// </summary>
		void FixMixedNoteheadOffsets() {
			if (Direction != 1) {
				return;
			}

			var width = noteheads[0].Size.x;

			for (var i = 1; i < noteheads.Count; i++) {
				var nw = noteheads[i].Size.x;

				noteheads[i].Position.x += width - nw;
			}
		}

		void FixNoteheadCollisions() {
			if (IsTab) {
				return;
			}

			if (noteheads.Count <= 1) {
				return;
			}

			var offset = MusicFont.SpaceHeight * 0.75f;

			// With a down stem, pairs are walked top to bottom and heads shift left. With an up
			// stem, they are walked bottom to top and heads shift right. A run of close heads
			// alternates on/off, so three stacked seconds shift only the middle one. A gap larger
			// than 0.75 space resets the alternation.
			var dir = Direction == 0 ? 1 : Direction;

			if (dir == -1) {
				var offsetOn = 0;

				for (var i = noteheads.Count - 2; i >= 0; i--) {
					offsetOn = Mathf.Abs(noteheads[i].Position.y - noteheads[i + 1].Position.y) > offset
						           ? 0
						           : 1 - offsetOn;

					noteheads[i].Position.x += offsetOn * dir * (noteheads[i].Size.x - 4f);
				}
			} else if (dir == 1) {
				var offsetOn = 0;

				for (var i = 1; i < noteheads.Count; i++) {
					offsetOn = Mathf.Abs(noteheads[i].Position.y - noteheads[i - 1].Position.y) > offset
						           ? 0
						           : 1 - offsetOn;

					noteheads[i].Position.x += offsetOn * dir * (noteheads[i].Size.x - 4f);
				}
			}
			
			FixMixedNoteheadOffsets();
		}

		void FixStem() {
			CalculateDefaultDirection();

			if (stemRequest != null) {
				Stem = new StemView(this, stemRequest, defaultDirection, Flags);

				// A deferred stem on a beamed note drops its flag.
				if (Beamed) {
					Stem.RemoveFlag();
				}

				stemRequest = null;
			}

			if (Stem != null) {
				Stem.CalculateDefaultLength(noteheads);
			}

			// Slashed grace notes show the slash on the stem only when they are not beamed.
			if (IsSlashedGrace && !Beamed && Stem != null) {
				Stem.AddSlash();
			}
		}
		
		void GetGuitarStringFret(Note note, int transpose, int extraTranspose, StaffData staffData, out int guitarString, out int guitarFret, out bool invalidNote) {
			invalidNote = false;
			
			guitarString = 0;
			guitarFret = 0;

			// Only non-rest notes on a TAB clef staff get string and fret. Seeing one switches the
			// whole view to tab mode.
			if (IsRest || staffData.ClefSign != ClefSign.TAB) {
				return;
			}

			if (!IsTab) {
				IsTab = true;
			}

			if (!note.GetGuitarStringFret(out guitarString, out guitarFret)) {
				return;
			}

			guitarFret += extraTranspose;

			// Transposition only shifts the fret. A fret below zero after that is re-placed by
			// FixNegativeFrets on another string.
			if (transpose == 0) {
				return;
			}

			guitarFret += transpose;

			if (guitarFret < 0) {
				FixNegativeFrets(note, extraTranspose, ref guitarString, ref guitarFret, out invalidNote);
			}
		}

		void PositionArticulations(int direction, IList<ArticulationView> articulations) {
			if (articulations == null || articulations.Count == 0) {
				return;
			}

			var staff = FirstNotehead.Staff;
			
			// Starts from the outermost point on that side, including the stem tip.
			var yra = direction == 1 ? TopWithStem : BottomWithStem;
			
			var nearestLine = staff.YToLineRound(yra);

			var notOnLine = Mathf.Approximately(nearestLine - Mathf.Floor(nearestLine), 0f);
			
			// notOnLine is true when nearestLine is whole. The first mark then goes 1.5 lines out,
			// or 1 line out from a half line, so it lands in a space.
			var yar = nearestLine + direction * (notOnLine ? 1.5f : 1f);

			var y = staff.LineToY(yar);

			var epsilon = MusicFont.SpaceHeight * 0.5f;

			// Just outside the staff's top or bottom line, the first mark moves another half space
			// out.
			if ((y < staff.Top || y > staff.Bottom) && notOnLine && (nearestLine <= 1.25f || nearestLine >= staff.Lines - 0.25f)) {
				y += direction * epsilon;
			}
			
			for (int i = 0; i < articulations.Count; i++) {
				var av = articulations[i];
				var nextA = i < articulations.Count - 1 ? articulations[i + 1] : null;

				// Marks that must be outside are pushed at least half a space past the staff edge.
				if (av.MustBeOutside) {
					if (direction == 1 && y > staff.Top - epsilon) {
						y = staff.Top - epsilon;
					} else if (direction == -1 && y < staff.Bottom + epsilon) {
						y = staff.Bottom + epsilon;
					}
				}

				av.Position.x = 18.5f * av.Scale;

				av.Position.y = y;

				var ofs = MusicFont.SpaceHeight;

				// Inside the staff, marks step one space each. Outside it, they step by the two
				// marks' heights plus 8. The step is negated so it moves away from the note.
				if (nextA != null && (y < staff.Top || y > staff.Bottom)) {
					ofs = av.TopHeight + nextA.BottomHeight + 8;
				}

				ofs *= -direction;

				y += ofs;
			}
		}

		void PositionArticulationsAhead(IList<ArticulationView> articulations) {
			if (articulations == null || articulations.Count == 0) {
				return;
			}

			var staff = FirstNotehead.Staff;
			
			foreach (var articulation in articulations) {
				articulation.Position.x = 92.5f * articulation.Scale;
				articulation.Position.y = staff.Top;
			}
		}

		/// <summary>
		/// Collects articulations from every chord member, since this runs for each head created.
		/// </summary>
		void RequestCreateArticulationsIfNeeded(Note note) {
			foreach (var n in note.Notations) {
				foreach (var o in n.Values) {
					if(o is Articulations a) {
							
						if (articulationRequests == null) {
							articulationRequests = new List<Articulations>();
						}
							
						articulationRequests.Add(a);
					}
				}
			}
		}

		void RequestCreateAugmentationDot(Note note, NoteheadView notehead, bool rest, int flagCount) {
			if (note.Dots.Length <= 0) {
				return;
			}
			
			dotRequests.Add(new DotRequest(){note = note, notehead = notehead, rest = rest, flagCount = flagCount});
		}

		/// <summary>
		/// Descending y puts the lowest head first. Top, bottom, collision and cluster code relies
		/// on this order.
		/// </summary>
		void SortNoteheads() {
			noteheads.Sort((a, b) => a.Position.y.CompareTo(b.Position.y) * -1);
		}
	}
}
