// Joins NAudio's MIDI classes (package NAudio.Midi) to the namespace Component_SongPlayer.NAudio the
// code uses: one alias per type, a MidiFile that records the track of each event it reads, and the
// events' `track` member.
global using MidiEvent = global::NAudio.Midi.MidiEvent;
global using NoteEvent = global::NAudio.Midi.NoteEvent;
global using NoteOnEvent = global::NAudio.Midi.NoteOnEvent;
global using TempoEvent = global::NAudio.Midi.TempoEvent;
global using TimeSignatureEvent = global::NAudio.Midi.TimeSignatureEvent;
global using KeySignatureEvent = global::NAudio.Midi.KeySignatureEvent;
global using TextEvent = global::NAudio.Midi.TextEvent;
global using MetaEventType = global::NAudio.Midi.MetaEventType;
global using MidiCommandCode = global::NAudio.Midi.MidiCommandCode;
global using ControlChangeEvent = global::NAudio.Midi.ControlChangeEvent;
global using PatchChangeEvent = global::NAudio.Midi.PatchChangeEvent;
global using PitchWheelChangeEvent = global::NAudio.Midi.PitchWheelChangeEvent;
global using MidiController = global::NAudio.Midi.MidiController;

using System.IO;
using System.Runtime.CompilerServices;

namespace Component_SongPlayer.NAudio
{
	// a midi file whose events know the track they were read from
	public class MidiFile : global::NAudio.Midi.MidiFile
	{
		public MidiFile(Stream inputStream, bool strictChecking)
			: base(inputStream, strictChecking)
		{
			// tracks are numbered from 0, in file order
			for (int t = 0; t < Tracks; t++)
			{
				foreach (MidiEvent e in Events[t])
				{
					e.track = t;
				}
			}
		}
	}

	public static class MidiEventTrack
	{
		// the track of each event read by a MidiFile (events made elsewhere are on track 0)
		private static readonly ConditionalWeakTable<MidiEvent, StrongBox<int>> tracks =
			new ConditionalWeakTable<MidiEvent, StrongBox<int>>();

		extension(MidiEvent midiEvent)
		{
			public int track
			{
				get
				{
					return tracks.TryGetValue(midiEvent, out StrongBox<int> box) ? box.Value : 0;
				}
				set
				{
					tracks.GetValue(midiEvent, e => new StrongBox<int>()).Value = value;
				}
			}
		}
	}
}
