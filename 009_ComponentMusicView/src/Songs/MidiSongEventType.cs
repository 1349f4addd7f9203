namespace Component_MusicView.Songs
{
	/// <summary>
	/// The kinds of MIDI event a MidiSong keeps; MidiSongEvent.Create drops every other kind.
	/// </summary>
	public enum MidiSongEventType
	{
		NoteOn,
		NoteOff,
		Tempo,
		TimeSignature,
		KeySignature,
		Lyric
	}
}
