/*
 * Returns one staff position per sharp or flat of a key signature, in order, taken from fixed
 * tables. Bass clef shifts every position down by 1, and a key with no accidentals gives an empty
 * list.
 */
using System.Collections.Generic;
using Component_MusicView.Songs;

namespace Component_MusicView.Notation
{
	public static class KeySignatureHelper
	{
		private static readonly float[] FlatsPositions = new float[] { 2, 3.5f, 1.5f, 3, 1, 2.5f, 0.5f };

		private static readonly float[] SharpsPositions = new float[] { 4, 2.5f, 4.5f, 3, 1.5f, 3.5f, 2 };

		public static List<float> GetPositions(KeySignature keySignature, bool isBassClef)
		{
			var positions = new List<float>();
			float offset = isBassClef ? -1f : 0f;
			// Positive counts are sharps and negative counts are flats. Each table holds seven
			// entries, so counts run from -7 to 7.
			int numberOfModifiers = keySignature.SharpsFlats;
			if (numberOfModifiers == 0)
			{
				return positions;
			}

			int i = 0;
			if (numberOfModifiers > 0)
			{
				//Sharps
				while (numberOfModifiers > 0)
				{
					positions.Add(SharpsPositions[i] + offset);
					numberOfModifiers--;
					i++;
				}

				return positions;
			}

			if (numberOfModifiers < 0)
			{
				//Flats
				while (numberOfModifiers < 0)
				{
					positions.Add(FlatsPositions[i] + offset);
					numberOfModifiers++;
					i++;
				}

				return positions;
			}

			return positions;
		}
	}
}
