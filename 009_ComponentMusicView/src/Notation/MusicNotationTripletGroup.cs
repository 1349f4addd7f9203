/*
 * Collects consecutive triplet chords of a measure into groups and picks one stem direction per
 * group. CreateTripletGroups scans the measure's chords in order, and Initialize is then called on
 * each group.
 */
namespace Component_MusicView.Notation
{
	using System.Collections.Generic;
	using System.Linq;


	public class MusicNotationTripletGroup
	{
		public const bool Debug = false;
		List<MusicNotationChord> chords = new List<MusicNotationChord>();
		public int StemDirection;


		public List<MusicNotationChord> Chords => chords;

		public MusicNotationChord FirstChord => chords.Count > 0 ? chords[0] : null;

		/// <summary>
		/// A bracket is drawn when any chord in the group is unbeamed on both sides, or when any
		/// chord is a rest.
		/// </summary>
		public bool IsBracketed => chords.Any(c => c.BeamNext == null && c.BeamPrevious == null) || chords.Any(c => c.Duration.IsRest);

		public MusicNotationChord LastChord => chords.Count > 0 ? chords[chords.Count - 1] : null;


		/// <summary>
		/// A group opens at a triplet chord. It closes once it holds at least two chords and their
		/// summed length passes IsEightNoteMultiple. A non-triplet chord discards any unfinished
		/// group, and chords left open at the end are never returned.
		/// </summary>
		public static List<MusicNotationTripletGroup> CreateTripletGroups(List<MusicNotationChord> chords)
		{
			var tripletGroups = new List<MusicNotationTripletGroup>();

			var currentEighthNoteCount = 0.0f;
			MusicNotationTripletGroup currentTriplet = null;

			for (var i = 0; i < chords.Count; i++)
			{
				var chord = chords[i];

				if (currentTriplet == null && chord.IsTriplet)
				{
					currentTriplet = new MusicNotationTripletGroup();
				}

				if (currentTriplet == null)
				{
					continue;
				}

				if (chord.IsTriplet)
				{
					currentTriplet.chords.Add(chord);
					currentEighthNoteCount += chord.Duration.FullDuration;
				}

				if (currentTriplet.chords.Count >= 2)
				{
					if (MusicNotationHelper.IsEightNoteMultiple(currentEighthNoteCount))
					{
						tripletGroups.Add(currentTriplet);
						currentTriplet = null;
						currentEighthNoteCount = 0.0f;
					}
				}
				if (!chord.IsTriplet)
				{
					currentTriplet = null;
					currentEighthNoteCount = 0.0f;
				}
			}
			return tripletGroups;
		}

		public void Initialize()
		{
			StemDirection = 1;
			if (chords.Count == 0)
			{
				return;
			}

			// Triplets can't start with ties from other measures.
			if (FirstChord.TiePrevious != null)
			{
				FirstChord.TiePrevious.TieNext = null;
				FirstChord.TurnRest();
				FirstChord.TiePrevious = null;
			}

			var stemUpCount = 0;
			var stemDownCount = 0;
			foreach (var chord in chords)
			{
				if (chord.Duration.IsRest)
				{
					continue;
				}
				if (chord.StemDirection == 1)
				{
					stemUpCount++;
				}
				if (chord.StemDirection == -1)
				{
					stemDownCount++;
				}
			}
			// Takes the majority direction of the non-rest stems, with ties going up; an empty
			// group keeps 1.
			StemDirection = stemUpCount >= stemDownCount ? 1 : -1;
		}
	}
}
