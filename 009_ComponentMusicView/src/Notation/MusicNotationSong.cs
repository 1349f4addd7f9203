/*
 * Wraps one MIDI song together with its optional chord table, lyrics sources, score data and tab
 * data. It builds measure notation lazily and caches it per channel, transpose and clef.
 * GetNotation goes through GetMeasures to CreateMeasures, which builds every measure of that key
 * in order, handing each one its predecessor. Lyrics come from the first available source: CSV,
 * then score data, then MIDI.
 */
namespace Component_MusicView.Notation
{
	using System;
	using System.Collections.Generic;
	using Component_Gakufu;
	using Songs;


	/// <summary>
	/// Cache key; equality and hashing cover all three fields.
	/// </summary>
	public struct MusicNotationSongIndex : IEquatable<MusicNotationSongIndex>
	{
		public readonly int Channel;
		public readonly int Transpose;
		public readonly bool Bass;


		public bool Equals(MusicNotationSongIndex other)
		{
			return Channel == other.Channel && Transpose == other.Transpose && Bass == other.Bass;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			return obj is MusicNotationSongIndex && Equals((MusicNotationSongIndex) obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Mixes the fields with the multiplier 397; unchecked lets overflow wrap instead
				// of throwing.
				return ((Channel * 397) ^ Transpose) * 397 ^ Bass.GetHashCode();
			}
		}


		public MusicNotationSongIndex(int channel, int transpose, bool bass)
		{
			Channel = channel;
			Transpose = transpose;
			Bass = bass;
		}
	}


	public class MusicNotationSong
	{
		readonly Dictionary<MusicNotationSongIndex, MusicNotationMeasure[]> data = new Dictionary<MusicNotationSongIndex, MusicNotationMeasure[]>();
		readonly ChannelToTrackMap channelToTrackMap;
		readonly Dictionary<int, ScoreData> scores = new Dictionary<int, ScoreData>();
		readonly Dictionary<int, ScoreData> tabs = new Dictionary<int, ScoreData>();
		readonly Dictionary<int, int> tabTranspose = new Dictionary<int, int>();
		readonly int count;
		readonly LyricsFromMidiData midiLyrics;
		readonly MidiSong song;
		List<List<string>> chordsData;
		LyricsFromCsvData csvLyrics;
		LyricsFromScoreData xmlLyrics;

		/// <summary>
		/// Passed to duration normalization when measures are built, so it must be set before the
		/// first GetNotation for a key.
		/// </summary>
		public bool UseComplexSubdivisions = true;


		public MusicNotationSong(MidiSong song)
		{
			this.song = song;
			count = song.Measures.Count;
			midiLyrics = new LyricsFromMidiData(this.song);
			channelToTrackMap = new ChannelToTrackMap(this.song);
		}

		public MusicNotationSong(Component_SongPlayer.Song song) : this(MidiSong.FromSong(song))
		{
		}


		public List<List<string>> ChordsData => chordsData;

		public int Count => count;

		/// <summary>
		/// Follows the same source priority as GetLyrics; CSV lyrics always count as single-track.
		/// </summary>
		public bool HasMultiTrackLyrics
		{
			get
			{
				if (csvLyrics != null && csvLyrics.HasLyrics)
				{
					return false;
				}
				if (xmlLyrics != null && xmlLyrics.HasLyrics)
				{
					return xmlLyrics.ChannelsCount > 1;
				}
				return midiLyrics.TrackCount > 1;
			}
		}

		public MidiSong Song => song;


		/// <summary>
		/// Scores and tabs both feed one shared score-lyrics source, created on first use.
		/// </summary>
		public void AddScores(int channel, ScoreData scoreData)
		{
			scores[channel] = scoreData;
			if (xmlLyrics == null)
			{
				xmlLyrics = new LyricsFromScoreData();
			}
			xmlLyrics.Add(channel, scoreData);
		}

		public void AddTabs(int channel, ScoreData scoreData)
		{
			tabs[channel] = scoreData;
			if (xmlLyrics == null)
			{
				xmlLyrics = new LyricsFromScoreData();
			}
			xmlLyrics.Add(channel, scoreData);
		}

		public void ClearScores()
		{
			scores.Clear();
		}

		public void ClearTabs()
		{
			tabs.Clear();
		}

		public IList<MusicNotationLyrics> GetLyrics(int track, int channel, int measure)
		{
			if (csvLyrics != null && csvLyrics.HasLyrics)
			{
				return csvLyrics.GetLyrics(measure);
			}
			if (xmlLyrics != null && xmlLyrics.HasLyrics)
			{
				// Per-channel score lyrics are used only for a real track (not -1) whose channel
				// has data; otherwise the default lyrics are returned.
				if (track != -1 && xmlLyrics.Contains(channel))
				{
					return xmlLyrics.Get(channel, measure);
				}
				return xmlLyrics.GetDefault(measure);
			}
			return GetMidiLyrics(track, measure);
		}

		public IList<MusicNotationLyrics> GetMidiLyrics(int track, int measure)
		{
			return midiLyrics.GetLyrics(track, measure);
		}

		public MusicNotationMeasure GetNotation(int channel, int transpose, int measure, bool isBassClef)
		{
			var data = GetMeasures(new MusicNotationSongIndex(channel, transpose, isBassClef));
			// The measure index is 0-based. The first call for a key builds and caches the whole
			// song for that key.
			return data[measure];
		}

		public ScoreData GetScore(int channel)
		{
			return scores.ContainsKey(channel) ? scores[channel] : null;
		}

		public ScoreData GetTab(int channel)
		{
			return tabs.ContainsKey(channel) ? tabs[channel] : null;
		}

		public int GetTabTranspose(int channel)
		{
			int value;
			if (tabTranspose.TryGetValue(channel, out value))
			{
				return value;
			}
			return 0;
		}
		
		public int GetTrackWithMostEventsFromChannel(int channel)
		{
			return channelToTrackMap.GetTrack(channel);
		}

		public void SetChords(List<List<string>> chordsData)
		{
			this.chordsData = chordsData;
		}

		public void SetCsvLyrics(List<List<string>> lyricsData)
		{
			csvLyrics = new LyricsFromCsvData(lyricsData);
		}

		public void SetTabTranspose(int channel, int value)
		{
			tabTranspose[channel] = value;
		}


		/// <summary>
		/// The flat preference comes from the transposed starting key (sharps give false, flats
		/// give true, none gives null) and applies to every measure, even after key changes.
		/// </summary>
		MusicNotationMeasure[] CreateMeasures(MusicNotationSongIndex index)
		{
			var measures = new MusicNotationMeasure[song.Measures.Count];

			var startingKeySignature = song.GetKeySignatureAt(0);
			var transposedKeySignature = KeySignature.Transpose(startingKeySignature, index.Transpose);
			bool? preferFlats;
			if (transposedKeySignature.SharpsFlats > 0)
			{
				preferFlats = false;
			}
			else if (transposedKeySignature.SharpsFlats < 0)
			{
				preferFlats = true;
			}
			else
			{
				preferFlats = null;
			}

			for (var i = 0; i < measures.Length; ++i)
			{
				// Each measure gets its predecessor so a chord ringing over the bar line can be
				// tied into the next measure.
				measures[i] = new MusicNotationMeasure(this, song.Measures[i], i == 0 ? null : measures[i - 1], index.Channel, index.Transpose, preferFlats, index.Bass);
			}

			return measures;
		}

		MusicNotationMeasure[] GetMeasures(MusicNotationSongIndex index)
		{
			MusicNotationMeasure[] songData;
			if (data.TryGetValue(index, out songData))
			{
				return songData;
			}

			songData = CreateMeasures(index);
			// Cached entries are never cleared, so chords set through SetChords after a key's
			// first build do not reach that key's measures.
			data[index] = songData;
			return songData;
		}
	}
}
