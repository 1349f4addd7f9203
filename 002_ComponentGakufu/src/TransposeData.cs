/*
 * Records a chromatic transposition for each measure and overall staff index. Within a measure,
 * the first transpose reported for a staff wins, and staves with none inherit the previous
 * measure's value, so a value carries forward until replaced. Get falls back to 0 when a staff has
 * no entry. Initialize must run after the staff layout is built, since it calls Staves.GetIndex.
 */
namespace Component_Gakufu
{
	using System.Collections.Generic;
	using Component_MusicXml;

	public class TransposeData
	{
		private const int DefaultTranspose = 0;

		public int Get(int measure, int staff)
		{
			return measures[measure].Get(staff) ?? DefaultTranspose;
		}

		public void Initialize(IEnumerable<MeasureData> measuresData)
		{
			StaffTranspose prev = null;
			foreach (var measure in measuresData)
			{
				var dic = new StaffTranspose();
				measures.Add(dic);

				foreach (var element in measure.Elements)
				{
					var attributes = element.Object as Attributes;
					if (attributes == null || attributes.Transposes == null)
						continue;
					foreach (var transpose in attributes.Transposes)
					{
						// Transpose numbers are one-based, with 1 as the default, and are
						// converted to the zero-based staff index that GetIndex expects.
						var index = measure.ScoreData.Staves.GetIndex(element.Part, (transpose.Number ?? 1) - 1);

						// Not sure if the transpose can change, but we respect the first one reported, in case it happens.

						if (!dic.ContainsKey(index))
							dic[index] = transpose.ChromaticWithOctave();
					}
				}

				for (var staff = 0; staff < measure.ScoreData.Staves.Count; staff++)
				{
					// Apparently just copying from the previous measure will be easier.
					if (dic.ContainsKey(staff))
						continue;

					if (prev == null)
						continue;
					if (!prev.ContainsKey(staff))
						continue;
					dic[staff] = prev[staff];
				}

				prev = dic;
			}
		}

		private readonly List<StaffTranspose> measures = new List<StaffTranspose>();

		private class StaffTranspose : Dictionary<int, int>
		{
			public int? Get(int staff)
			{
				int tr;
				return TryGetValue(staff, out tr) ? tr : (int?) null;
			}
		}
	}
}
