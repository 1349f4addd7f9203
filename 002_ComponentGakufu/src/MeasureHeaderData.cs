using System.Collections.Generic;
using Component_MusicXml;

namespace Component_Gakufu
{
	/// <summary>
	/// The clefs, keys and times found at the start of a measure.
	/// </summary>
	public class MeasureHeaderData
	{
		/// <summary>
		/// the clefs, with the index of their part
		/// </summary>
		public readonly List<KeyValuePair<int, Clef>> Clefs;

		/// <summary>
		/// whether any clef, key or time was found
		/// </summary>
		public readonly bool HasAnything;

		/// <summary>
		/// the keys, with the index of their part
		/// </summary>
		public readonly List<KeyValuePair<int, Key>> Keys;

		/// <summary>
		/// the measure this header belongs to
		/// </summary>
		public readonly MeasureData MeasureData;

		/// <summary>
		/// the times, with the index of their part
		/// </summary>
		public readonly List<KeyValuePair<int, Time>> Times;

		/// <summary>
		/// Initializes a new instance of the <see cref="MeasureHeaderData"/> class.
		/// </summary>
		public MeasureHeaderData(MeasureData measureData)
		{
			MeasureData = measureData;
			HasAnything = false;

			var attributesList = new List<KeyValuePair<int, Attributes>>();
			foreach (var element in measureData.Elements)
			{
				var attributes = element.Object as Attributes;
				// Only attributes at tick 0 count as the measure header, so mid-measure changes
				// are ignored.
				if (attributes != null && element.Tick == 0)
					attributesList.Add(new KeyValuePair<int, Attributes>(element.Part, attributes));
			}

			// With no such attributes, Clefs, Keys and Times stay null rather than empty, so
			// callers must check for null.
			if (attributesList.Count == 0)
				return;

			Clefs = new List<KeyValuePair<int, Clef>>();
			Keys = new List<KeyValuePair<int, Key>>();
			Times = new List<KeyValuePair<int, Time>>();

			foreach (var pair in attributesList)
			{
				if (pair.Value.Clefs != null)
				{
					foreach (var clef in pair.Value.Clefs)
					{
						Clefs.Add(new KeyValuePair<int, Clef>(pair.Key, clef));
						HasAnything = true;
					}
				}

				if (pair.Value.Keys != null)
				{
					foreach (var key in pair.Value.Keys)
					{
						Keys.Add(new KeyValuePair<int, Key>(pair.Key, key));
						HasAnything = true;
					}
				}

				if (pair.Value.Times != null)
				{
					foreach (var time in pair.Value.Times)
					{
						Times.Add(new KeyValuePair<int, Time>(pair.Key, time));
						HasAnything = true;
					}
				}
			}
		}

		/// <summary>
		/// Gets the name of the first key signature.
		/// </summary>
		public string GetMainKeySignatureName(int transpose)
		{
			// Keys[0] belongs to the first selected part that declared a key at tick 0.
			if (Keys == null || Keys.Count <= 0)
				return string.Empty;

			return Keys[0].Value.GetName(transpose);
		}
	}
}
