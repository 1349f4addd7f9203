/*
 * Holds the vector fonts, sprites, colours and measurements used to draw notation, as a Unity
 * asset that can be created from the Create menu. The data is grouped by category into nested
 * serializable structs whose fields are set in the Inspector. Several structs add lookups that
 * turn MusicXML values into a sprite or short text. GetNoteheadSprite sends rests to RestsData and
 * notes to NoteheadsData, which also reports stem offsets for the chosen head. The accidental,
 * articulation, flag and rest lookups and the string ornament lookup return null for values they
 * have no case for. The clef, octave, time signature and notehead lookups fall back to a default
 * sprite instead.
 */
using Component_MusicXml;
using Component_Vector;
using UnityEngine;

namespace Component_Gakufu
{
	[CreateAssetMenu]
	public class MusicFont : ScriptableObject
	{
		public VectorFont EducationalFont;
		public VectorFont HarmonyFont;
		public VectorFont LyricFont;
		public VectorFont TextFont;
		public AccidentalsData Accidentals;
		public Sprite AntiAliasLineSprite;
		public ArticulationsData Articulations;
		public Sprite CircleSprite;
		public ClefsData Clefs;
		public Color32 Color;
		public DotsData Dots;
		public DynamicsData Dynamics;
		public EngravingDefaultsData EngravingDefaults;
		public FingeringsData Fingerings;
		public FlagsData Flags;
		public GuitarStringsData GuitarStrings;
		public MetronomeNotesData MetronomeNotes;
		public NotationsData Notations;
		public NoteheadsData Noteheads;
		public OctavesData Octaves;
		public OrnamentsData Ornaments;
		public Color32 PaperColor;
		public PedalData Pedals;
		public RestsData Rests;
		/// <summary>
		/// BarlinesRenderer uses this length as the extra gap it inserts when a dotted heavy-light
		/// barline starts a system that has a header.
		/// </summary>
		public float SpaceHeight;
		public StavesData Staves;
		public SymbolsData Symbols;
		public TimeSignaturesData TimeSignature;
		public TupletsData Tuplets;
		public Sprite WhiteSprite;

		/// <summary>
		/// All three stem offsets are zeroed first, so a rest, which goes to RestsData, reports no
		/// offsets. For rests, noteheadValue and filled are ignored.
		/// </summary>
		public Sprite GetNoteheadSprite
		(
			NoteTypeValue noteType,
			bool isRest,
			NoteheadValue? noteheadValue,
			YesNo? filled,
			out float stemUpOffsetY,
			out float stemDownOffsetY,
			out float stemOffsetX
		)
		{
			stemUpOffsetY = 0f;
			stemDownOffsetY = 0f;
			stemOffsetX = 0f;

			if (!isRest)
			{
				return Noteheads.GetSprite(noteType, noteheadValue, filled, out stemUpOffsetY, out stemDownOffsetY, out stemOffsetX);
			}

			return Rests.GetSprite(noteType);
		}

		[System.Serializable]
		public struct AccidentalsData
		{
			public VectorFont Font;
			public Sprite SharpSprite;
			public Sprite FlatSprite;
			public Sprite NaturalSprite;

			/// <summary>
			/// Maps an accidental to one or two characters rather than to a sprite. Paired
			/// spellings give the same string: doubleSharp with sharpSharp, and doubleFlat with
			/// flatFlat. The combined and quarter-tone accidentals give two characters. Any value
			/// without a case returns null, so callers have to check the result before drawing.
			/// </summary>
			public string GetText(AccidentalValue accidentalValue)
			{
				switch (accidentalValue)
				{
					case global::Component_MusicXml.AccidentalValue.sharp:
						{
							return "#";
						}
					case global::Component_MusicXml.AccidentalValue.natural:
						{
							return "n";
						}
					case global::Component_MusicXml.AccidentalValue.flat:
						{
							return "b";
						}
					case global::Component_MusicXml.AccidentalValue.doubleSharp:
					case global::Component_MusicXml.AccidentalValue.sharpSharp:
						{
							return "x";
						}
					case global::Component_MusicXml.AccidentalValue.doubleFlat:
					case global::Component_MusicXml.AccidentalValue.flatFlat:
						{
							return "B";
						}
					case global::Component_MusicXml.AccidentalValue.naturalSharp:
						{
							return "n#";
						}
					case global::Component_MusicXml.AccidentalValue.naturalFlat:
						{
							return "nb";
						}
					case global::Component_MusicXml.AccidentalValue.quarterSharp:
						{
							return "#x";
						}
					case global::Component_MusicXml.AccidentalValue.quarterFlat:
						{
							return "bB";
						}
				}

				return null;
			}
		}

		[System.Serializable]
		public struct ArticulationsData
		{
			public Sprite AccentAboveSprite;
			public Sprite StaccatoAboveSprite;
			public Sprite TenutoAboveSprite;
			public Sprite StaccatissimoAboveSprite;
			public Sprite StaccatissimoBelowSprite;
			public Sprite SpiccatoAboveSprite;
			public Sprite SpiccatoBelowSprite;
			public Sprite StrongAccentAboveSprite;
			public Sprite StrongAccentBelowSprite;
			public Sprite OpenSprite;
			public Sprite ClosedSprite;
			public Sprite UpBowSprite;
			public Sprite DownBowSprite;
			public Sprite FermataNormalAboveSprite;
			public Sprite FermataNormalBelowSprite;
			public Sprite FermataAngledAboveSprite;
			public Sprite FermataAngledBelowSprite;
			public Sprite FermataSquaredAboveSprite;
			public Sprite FermataSquaredBelowSprite;
			public Sprite PluckedSnapPizzicatoAboveSprite;
			public Sprite BreathMarkSprite;
			public Sprite CaesuraSprite;

			/// <summary>
			/// Matches hyphenated names exactly and case-sensitively. For the five marks that have
			/// both sprites, only direction 1 picks the above sprite; any other value, 0 or -1
			/// included, picks the below one. For example, ("fermata-square", -1) gives
			/// FermataSquaredBelowSprite. Other marks ignore direction, and an unknown name returns
			/// null.
			/// </summary>
			public Sprite GetSprite(string text, int direction)
			{
				switch (text)
				{
					case "accent":
						{
							return AccentAboveSprite;
						}
					case "staccato":
						{
							return StaccatoAboveSprite;
						}
					case "tenuto":
						{
							return TenutoAboveSprite;
						}
					case "staccatissimo":
						{
							if (direction != 1)
							{
								return StaccatissimoBelowSprite;
							}

							return StaccatissimoAboveSprite;
						}
					case "spiccato":
						{
							if (direction != 1)
							{
								return SpiccatoBelowSprite;
							}

							return SpiccatoAboveSprite;
						}
					case "strong-accent":
						{
							if (direction != 1)
							{
								return StrongAccentBelowSprite;
							}

							return StrongAccentAboveSprite;
						}
					case "open":
						{
							return OpenSprite;
						}
					case "closed":
						{
							return ClosedSprite;
						}
					case "up-bow":
						{
							return UpBowSprite;
						}
					case "down-bow":
						{
							return DownBowSprite;
						}
					case "fermata-normal":
						{
							if (direction != 1)
							{
								return FermataNormalBelowSprite;
							}

							return FermataNormalAboveSprite;
						}
					case "fermata-angled":
						{
							if (direction != 1)
							{
								return FermataAngledBelowSprite;
							}

							return FermataAngledAboveSprite;
						}
					case "fermata-square":
						{
							if (direction != 1)
							{
								return FermataSquaredBelowSprite;
							}

							return FermataSquaredAboveSprite;
						}
					case "snap-pizzicato":
						{
							return PluckedSnapPizzicatoAboveSprite;
						}
					case "breath-mark":
						{
							return BreathMarkSprite;
						}
					case "caesura":
						{
							return CaesuraSprite;
						}
				}

				return null;
			}
		}

		[System.Serializable]
		public struct ClefsData
		{
			public Sprite TabSmallClefSprite;
			public Sprite PercussionClefSprite;
			public Sprite TrebleClefSprite;
			public Sprite BassClefSprite;
			public Sprite AltoClefSprite;
			public Sprite TabClefSprite;
			public Sprite EightSprite;
			public Sprite FifteenSprite;

			/// <summary>
			/// G, C and F each map to a single sprite. TAB picks the full tab clef only for more
			/// than four staff lines: 6 lines gives TabClefSprite, while 4 gives
			/// TabSmallClefSprite. Any sign without a case falls back to the treble clef.
			/// </summary>
			public Sprite GetSprite(ClefSign clefSign, int staffLines)
			{
				switch (clefSign)
				{
					case global::Component_MusicXml.ClefSign.G:
						{
							return TrebleClefSprite;
						}
					case global::Component_MusicXml.ClefSign.C:
						{
							return AltoClefSprite;
						}
					case global::Component_MusicXml.ClefSign.F:
						{
							return BassClefSprite;
						}
					case global::Component_MusicXml.ClefSign.TAB:
						{
							if (staffLines > 4)
							{
								return TabClefSprite;
							}

							return TabSmallClefSprite;
						}
					case global::Component_MusicXml.ClefSign.percussion:
						{
							return PercussionClefSprite;
						}
					default:
						{
							return TrebleClefSprite;
						}
				}
			}
		}

		[System.Serializable]
		public struct FlagsData
		{
			public Sprite _8thDownSprite;
			public Sprite _8thUpSprite;
			public Sprite _16thDownSprite;
			public Sprite _16thUpSprite;
			public Sprite _32ndDownSprite;
			public Sprite _32ndUpSprite;
			public Sprite _64thDownSprite;
			public Sprite _64thUpSprite;
			public Sprite _128thDownSprite;
			public Sprite _128thUpSprite;
			public Sprite _256thDownSprite;
			public Sprite _256thUpSprite;
			public Sprite _512thDownSprite;
			public Sprite _512thUpSprite;
			public Sprite _1024thDownSprite;
			public Sprite _1024thUpSprite;

			/// <summary>
			/// count is the number of flags. 1 gives the eighth flag, and each step halves the
			/// value, up to 8 for the 1024th. For example, count 3 with up true gives
			/// _32ndUpSprite. A count outside 1 to 8, zero included, returns null.
			/// </summary>
			public Sprite GetSprite(int count, bool up)
			{
				if (up)
				{
					switch (count)
					{
						case 1:
							{
								return _8thUpSprite;
							}
						case 2:
							{
								return _16thUpSprite;
							}
						case 3:
							{
								return _32ndUpSprite;
							}
						case 4:
							{
								return _64thUpSprite;
							}
						case 5:
							{
								return _128thUpSprite;
							}
						case 6:
							{
								return _256thUpSprite;
							}
						case 7:
							{
								return _512thUpSprite;
							}
						case 8:
							{
								return _1024thUpSprite;
							}
					}
				}
				else
				{
					switch (count)
					{
						case 1:
							{
								return _8thDownSprite;
							}
						case 2:
							{
								return _16thDownSprite;
							}
						case 3:
							{
								return _32ndDownSprite;
							}
						case 4:
							{
								return _64thDownSprite;
							}
						case 5:
							{
								return _128thDownSprite;
							}
						case 6:
							{
								return _256thDownSprite;
							}
						case 7:
							{
								return _512thDownSprite;
							}
						case 8:
							{
								return _1024thDownSprite;
							}
					}
				}

				return null;
			}
		}

		[System.Serializable]
		public struct NoteheadsData
		{
			public Sprite BlackSprite;
			public Sprite LongSprite;
			public Sprite MaximaSprite;
			public Sprite EmptyWholeSprite;
			public Sprite EmptyWholeBorderSprite;
			public Sprite EmptyHalfSprite;
			public Sprite EmptyHalfBorderSprite;
			public Sprite DoubleWholeSprite;
			public Sprite HalfSprite;
			public Sprite ParenthesisLeftSprite;
			public Sprite ParenthesisRightSprite;
			public Sprite WholeSprite;
			public Sprite XBlackSprite;
			public Sprite CircleXSprite;
			public Sprite XOrnateSprite;
			public Sprite XOrnateEllipseSprite;
			public Sprite SlashBlack;
			public Sprite SlashWhiteHalf;
			public Sprite SlashWhiteWhole;
			public Sprite SlashedBlack1Sprite;
			public Sprite SlashedBlack2Sprite;
			public Sprite SlashedDoubleWhole1Sprite;
			public Sprite SlashedDoubleWhole2Sprite;
			public Sprite SlashedHalf1Sprite;
			public Sprite SlashedHalf2Sprite;
			public Sprite SlashedWhole1Sprite;
			public Sprite SlashedWhole2Sprite;
			public Sprite SquareBlackSprite;
			public Sprite SquareWhiteSprite;
			public Sprite TriangleDownBlackSprite;
			public Sprite TriangleDownWhiteSprite;
			public Sprite TriangleUpBlackSprite;
			public Sprite TriangleUpWhiteSprite;
			public Sprite DiamondBlackSprite;
			public Sprite DiamondWhiteSprite;
			public Sprite NoneSprite;

			/// <summary>
			/// Picks the head shape from noteheadValue and a hollow or black variant from noteType.
			/// The three stem offsets start at zero and only the shapes that need them set them. A
			/// null noteheadValue is treated as normal, which has no case here. So normal, like any
			/// other unlisted value, falls through to the plain heads from GetNormalSprite.
			/// </summary>
			public Sprite GetSprite
			(
				NoteTypeValue noteType,
				NoteheadValue? noteheadValue,
				YesNo? filled,
				out float stemUpOffsetY,
				out float stemDownOffsetY,
				out float stemOffsetX
			)
			{
				stemUpOffsetY = 0f;
				stemDownOffsetY = 0f;
				stemOffsetX = 0f;

				if (noteheadValue == null)
				{
					noteheadValue = global::Component_MusicXml.NoteheadValue.normal;
				}

				switch (noteheadValue)
				{
					case global::Component_MusicXml.NoteheadValue.none:
						{
							return NoneSprite;
						}
					// Breve, whole and half x heads use the circled sprite with no offsets.
					// Shorter durations use the black x and move both stem ends by -0.425. The
					// cross case below follows the same pattern with the ornate sprites.
					case global::Component_MusicXml.NoteheadValue.x:
						{
							if (noteType == NoteTypeValue.breve ||
								noteType == NoteTypeValue.whole ||
								noteType == NoteTypeValue.half)
							{
								return CircleXSprite;
							}

							stemUpOffsetY = stemDownOffsetY = -0.425f;

							return XBlackSprite;
						}
					case global::Component_MusicXml.NoteheadValue.cross:
						{
							if (noteType == NoteTypeValue.breve ||
								noteType == NoteTypeValue.whole ||
								noteType == NoteTypeValue.half)
							{
								return XOrnateEllipseSprite;
							}

							stemUpOffsetY = stemDownOffsetY = -0.425f;

							return XOrnateSprite;
						}
					// Both circled kinds share one sprite for every duration and set no offsets.
					case global::Component_MusicXml.NoteheadValue.circleX:
					case global::Component_MusicXml.NoteheadValue.circleDot:
						{
							return CircleXSprite;
						}
					// Inverted and upright triangles set the up and down offsets with opposite
					// signs. Inverted gives -0.485 up and 0.485 down; triangle and leftTriangle
					// below give the reverse.
					case global::Component_MusicXml.NoteheadValue.inverted_triangle:
						{
							stemUpOffsetY = -0.485f;
							stemDownOffsetY = 0.485f;

							if (noteType == NoteTypeValue.breve ||
								noteType == NoteTypeValue.whole ||
								noteType == NoteTypeValue.half)
							{
								return TriangleDownWhiteSprite;
							}

							return TriangleDownBlackSprite;
						}
					case global::Component_MusicXml.NoteheadValue.triangle:
					case global::Component_MusicXml.NoteheadValue.leftTriangle:
						{
							stemUpOffsetY = 0.485f;
							stemDownOffsetY = -0.485f;

							if (noteType == NoteTypeValue.breve ||
								noteType == NoteTypeValue.whole ||
								noteType == NoteTypeValue.half)
							{
								return TriangleUpWhiteSprite;
							}

							return TriangleUpBlackSprite;
						}
					// Both arrow heads move the stem by -0.405 vertically in either direction and
					// by -0.45 horizontally. They reuse the triangle sprites, hollow for breve,
					// whole and half.
					case global::Component_MusicXml.NoteheadValue.arrowDown:
						{
							stemUpOffsetY = -0.405f;
							stemDownOffsetY = -0.405f;
							stemOffsetX = -0.45f;

							if (noteType == NoteTypeValue.breve ||
								noteType == NoteTypeValue.whole ||
								noteType == NoteTypeValue.half)
							{
								return TriangleDownWhiteSprite;
							}

							return TriangleDownBlackSprite;
						}
					case global::Component_MusicXml.NoteheadValue.arrowUp:
						{
							stemUpOffsetY = -0.405f;
							stemDownOffsetY = -0.405f;
							stemOffsetX = -0.45f;

							if (noteType == NoteTypeValue.breve ||
								noteType == NoteTypeValue.whole ||
								noteType == NoteTypeValue.half)
							{
								return TriangleUpWhiteSprite;
							}

							return TriangleUpBlackSprite;
						}
					// slashed and backslashed use the 1 and 2 sprite sets respectively, with one
					// sprite per duration from breve to half and black for quarter and shorter.
					// Only the horizontal offset changes, by -0.170.
					case global::Component_MusicXml.NoteheadValue.slashed:
						{
							stemOffsetX = -0.170f;

							if (noteType == NoteTypeValue.breve)
							{
								return SlashedDoubleWhole1Sprite;
							}
							else if (noteType == NoteTypeValue.whole)
							{
								return SlashedWhole1Sprite;
							}
							else if (noteType == NoteTypeValue.half)
							{
								return SlashedHalf1Sprite;
							}

							return SlashedBlack1Sprite;
						}
					case global::Component_MusicXml.NoteheadValue.backslashed:
						{
							stemOffsetX = -0.170f;

							if (noteType == NoteTypeValue.breve)
							{
								return SlashedDoubleWhole2Sprite;
							}
							else if (noteType == NoteTypeValue.whole)
							{
								return SlashedWhole2Sprite;
							}
							else if (noteType == NoteTypeValue.half)
							{
								return SlashedHalf2Sprite;
							}

							return SlashedBlack2Sprite;
						}
					// Unlike the other shapes, breve and whole share SlashWhiteWhole here and half
					// gets its own white sprite. Both stem offsets are -0.5.
					case global::Component_MusicXml.NoteheadValue.slash:
						{
							stemUpOffsetY = stemDownOffsetY = -0.500f;

							if (noteType == NoteTypeValue.breve ||
								noteType == NoteTypeValue.whole)
							{
								return SlashWhiteWhole;
							}
							else if (noteType == NoteTypeValue.half)
							{
								return SlashWhiteHalf;
							}

							return SlashBlack;
						}
					// An explicit filled value takes precedence over duration: yes gives the black
					// diamond and no gives the white one, even for a quarter. Only when filled is
					// null do breve, whole and half pick white.
					case global::Component_MusicXml.NoteheadValue.diamond:
						{
							if (filled != null)
							{
								if (filled == YesNo.yes)
								{
									return DiamondBlackSprite;
								}

								return DiamondWhiteSprite;
							}

							if (noteType == NoteTypeValue.breve ||
								noteType == NoteTypeValue.whole ||
								noteType == NoteTypeValue.half)
							{
								return DiamondWhiteSprite;
							}

							return DiamondBlackSprite;
						}
					// Square heads are hollow for breve, whole and half and black otherwise, with
					// no stem offsets.
					case global::Component_MusicXml.NoteheadValue.square:
						{
							if (noteType == NoteTypeValue.breve ||
								noteType == NoteTypeValue.whole ||
								noteType == NoteTypeValue.half)
							{
								return SquareWhiteSprite;
							}

							return SquareBlackSprite;
						}
				}

				// Reached only when no shape case returned, so the -0.15 offsets apply just to
				// plain maxima and long heads. An x head of the same duration, for example, gets
				// -0.425 instead.
				if (noteType == NoteTypeValue.maxima ||
					noteType == NoteTypeValue.@long)
				{
					stemUpOffsetY = stemDownOffsetY = -0.15f;
				}

				return GetNormalSprite(noteType);
			}

			/// <summary>
			/// Quarter and every shorter duration share BlackSprite; only maxima through half have
			/// heads of their own.
			/// </summary>
			private Sprite GetNormalSprite(NoteTypeValue noteType)
			{
				switch (noteType)
				{
					case NoteTypeValue.maxima:
						{
							return MaximaSprite;
						}
					case NoteTypeValue.@long:
						{
							return LongSprite;
						}
					case NoteTypeValue.breve:
						{
							return DoubleWholeSprite;
						}
					case NoteTypeValue.whole:
						{
							return WholeSprite;
						}
					case NoteTypeValue.half:
						{
							return HalfSprite;
						}
				}

				return BlackSprite;
			}
		}

		[System.Serializable]
		public struct OctavesData
		{
			public Sprite OttavaSprite;
			public Sprite QuindicesimaSprite;
			public Sprite VentiduesimaSprite;

			/// <summary>
			/// Only 22 and 15 are matched. Any other number, including 8, 0 or a negative one,
			/// gives OttavaSprite.
			/// </summary>
			public Sprite GetSprite(int number)
			{
				if (number == 22)
				{
					return VentiduesimaSprite;
				}
				else if (number == 15)
				{
					return QuindicesimaSprite;
				}

				return OttavaSprite;
			}
		}

		[System.Serializable]
		public struct OrnamentsData
		{
			public Sprite MordentSprite;
			public Sprite ShortTrillSprite;
			public Sprite TrillSprite;
			public Sprite TurnSprite;
			public Sprite TurnInvertedSprite;
			public Sprite TurnSlashSprite;
			public Sprite TurnUpSprite;
			public Sprite TurnUpSSprite;

			/// <summary>
			/// Tells the two kinds apart by element name: "inverted-mordent" gives
			/// ShortTrillSprite, and any other name gives MordentSprite.
			/// </summary>
			public Sprite GetSprite(global::Component_MusicXml.Mordent mordent)
			{
				if (mordent.ElementName == "inverted-mordent")
				{
					return ShortTrillSprite;
				}

				return MordentSprite;
			}

			/// <summary>
			/// Checks the slash flag first, then the element name. Either a slash set to yes or the
			/// name "inverted-turn" gives TurnSlashSprite; everything else gives TurnSprite.
			/// </summary>
			public Sprite GetSprite(global::Component_MusicXml.HorizontalTurn horizontalTurn)
			{
				if (horizontalTurn.Slash == global::Component_MusicXml.YesNo.yes)
				{
					return TurnSlashSprite;
				}

				if (horizontalTurn.ElementName == "inverted-turn")
				{
					return TurnSlashSprite;
				}

				return TurnSprite;
			}

			/// <summary>
			/// Compares the text exactly, case and spacing included, against two phrases. Anything
			/// else, a null string included, returns null.
			/// </summary>
			public Sprite GetSprite(string otherDirection)
			{
				if (otherDirection == "Reversed turn")
				{
					return TurnInvertedSprite;
				}
				else if (otherDirection == "Trill")
				{
					return TrillSprite;
				}

				return null;
			}
		}

		[System.Serializable]
		public struct RestsData
		{
			public Sprite MaximaSprite;
			public Sprite LongSprite;
			public Sprite BreveSprite;
			public Sprite WholeSprite;
			public Sprite HalfSprite;
			public Sprite QuarterSprite;
			public Sprite _8thSprite;
			public Sprite _16thSprite;
			public Sprite _32ndSprite;
			public Sprite _64thSprite;
			public Sprite _128thSprite;
			public Sprite _256thSprite;
			public Sprite _512thSprite;
			public Sprite _1024thSprite;

			/// <summary>
			/// Maps each duration from maxima to 1024th to its own rest sprite; a value with no
			/// case returns null.
			/// </summary>
			public Sprite GetSprite(NoteTypeValue noteType)
			{
				switch (noteType)
				{
					case NoteTypeValue.maxima:
						{
							return MaximaSprite;
						}

					case NoteTypeValue.@long:
						{
							return LongSprite;
						}

					case NoteTypeValue.breve:
						{
							return BreveSprite;
						}

					case NoteTypeValue.whole:
						{
							return WholeSprite;
						}

					case NoteTypeValue.half:
						{
							return HalfSprite;
						}

					case NoteTypeValue.quarter:
						{
							return QuarterSprite;
						}

					case NoteTypeValue.eighth:
						{
							return _8thSprite;
						}

					case NoteTypeValue._16th:
						{
							return _16thSprite;
						}

					case NoteTypeValue._32nd:
						{
							return _32ndSprite;
						}

					case NoteTypeValue._64th:
						{
							return _64thSprite;
						}

					case NoteTypeValue._128th:
						{
							return _128thSprite;
						}

					case NoteTypeValue._256th:
						{
							return _256thSprite;
						}

					case NoteTypeValue._512th:
						{
							return _512thSprite;
						}

					case NoteTypeValue._1024th:
						{
							return _1024thSprite;
						}
				}

				return null;
			}
		}

		[System.Serializable]
		public struct TimeSignaturesData
		{
			public Sprite CommonSprite;
			public Sprite CutSprite;
			public VectorFont Font;

			/// <summary>
			/// Only common and cut have cases. A null symbol or any other value falls back to
			/// CommonSprite.
			/// </summary>
			public Sprite GetSprite(TimeSymbol? timeSymbol)
			{
				switch (timeSymbol)
				{
					case TimeSymbol.common:
						{
							return CommonSprite;
						}
					case TimeSymbol.cut:
						{
							return CutSprite;
						}
				}

				return CommonSprite;
			}
		}

		[System.Serializable]
		public struct DotsData
		{
			public Sprite RepeatSprite;
			public Sprite AugmentationSprite;
		}

		[System.Serializable]
		public struct DynamicsData
		{
			public VectorFont Font;
		}

		[System.Serializable]
		public struct EngravingDefaultsData
		{
			public float StaffLineThickness;
			public float StemThickness;
			public float BeamThickness;
			public float BeamSpacing;
			public float LegerLineThickness;
			public float LegerLineExtension;
			public float SlurEndpointThickness;
			public float SlurMidpointThickness;
			public float TieEndpointThickness;
			public float TieMidpointThickness;
			public float ThinBarlineThickness;
			public float ThickBarlineThickness;
			public float DashedBarlineThickness;
			public float DashedBarlineDashLength;
			public float DashedBarlineGapLength;
			public float BarlineSeparation;
			public float RepeatBarlineDotSeparation;
			public float BracketThickness;
			public float SubBracketThickness;
			public float HairpinThickness;
			public float OctaveLineThickness;
			public float PedalLineThickness;
			public float RepeatEndingLineThickness;
			public float ArrowShaftThickness;
			public float LyricLineThickness;
			public float TextEnclosureThickness;
			public float TupletBracketThickness;
		}

		[System.Serializable]
		public struct FingeringsData
		{
			public VectorFont Font;
		}

		[System.Serializable]
		public struct GuitarStringsData
		{
			public VectorFont Font;
		}

		[System.Serializable]
		public struct MetronomeNotesData
		{
			public Sprite _8thUpSprite;
			public Sprite _16thUpSprite;
			public Sprite _32ndUpSprite;
			public Sprite _64thUpSprite;
			public Sprite HalfUpSprite;
			public Sprite QuarterUpSprite;
			public Sprite WholeSprite;
			public Sprite HalfLegerLineSprite;
			public Sprite WholeLegerLineSprite;
		}

		[System.Serializable]
		public struct NotationsData
		{
			public Sprite ArpeggiatoSprite;
			public Sprite ArpeggiatoUpSprite;
			public Sprite ArpeggiatoDownSprite;
			public Sprite RightHandTapSprite;
			public Sprite VibratoSprite;
			public Sprite TremoloSprite;
			public Sprite BendArrowSprite;
		}

		[System.Serializable]
		public struct PedalData
		{
			public Sprite PedalOnSprite;
			public Sprite PedalOffSprite;
		}

		[System.Serializable]
		public struct StavesData
		{
			public Sprite BraceSprite;
			public Sprite BracketTopSprite;
			public Sprite BracketBottomSprite;
		}

		[System.Serializable]
		public struct SymbolsData
		{
			public Sprite ArrowUpSprite;
			public Sprite ArrowDownSprite;
		}

		[System.Serializable]
		public struct TupletsData
		{
			public VectorFont Font;
		}
	}
}
