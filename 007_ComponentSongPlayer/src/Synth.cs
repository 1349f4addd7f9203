using System;

namespace Component_SongPlayer
{
	// the synth handles all the note input/output, controls, etc
	public sealed class Synth
	{
		// the track channels we have (18 total)
		private const int MaxChannels = 18;

		// drum channel
		public const int DrumsChannel = 10;

		// metronome channel -> always the 18th channel
		public const int MetronomeChannel = 17;

		// channel information for each midi track
		private readonly Channel[] channels = new Channel[MaxChannels];

		// peak information for rendering
		private readonly float[] peaks = new float[MaxChannels];

		// track information
		private readonly Track[] tracks = new Track[MaxChannels];

		// number of potential voices this synth can have active
		private readonly int polyphony;

		/// <summary>
		/// Voices are reused in a ring; they are made once in the constructor and added to the
		/// engine for the synth's whole life.
		/// </summary>
		private readonly Voice[] voices;

		// global transpose which is added to all notes
		private int globalTranspose;

		// global volume for the entire song
		private float globalVolume;

		// index of voice
		private int voiceIndex;

		// metronome as a property
		public bool Metronome
		{
			get
			{
				// metronome is on when its channel is not muted
				return !tracks[MetronomeChannel].mute;
			}
			set
			{
				// mute/unmute metronome channel
				tracks[MetronomeChannel].mute = !value;
			}
		}

		public int ActiveVoiceCount
		{
			get
			{
				int count = 0;

				for (int v = 0; v < voices.Length; v++)
				{
					if (voices[v].IsActive)
					{
						count++;
					}
				}

				return count;
			}
		}

		// the audio engine the voices are added to
		public readonly AudioEngine AudioEngine;

		// the instrument bank
		public readonly InstrumentBank InstrumentBank;

		// create an engine with specific instruments and a number of voices
		public Synth(AudioEngine engine, int polyphony, InstrumentLoader[] loaders)
			: this(engine, polyphony)
		{
			// assign loaders
			InstrumentBank = new InstrumentBank(loaders);
		}

		// Copy another synth, while keeping the loaders used in that synth
		public Synth(AudioEngine engine, Synth synth)
			: this(engine, synth.polyphony)
		{
			// save off the transposition values
			globalTranspose = synth.globalTranspose;
			globalVolume = synth.globalVolume;

			// copy the instrument bank over
			InstrumentBank = synth.InstrumentBank;

			// copy the channel
			for (int c = 0; c < MaxChannels; c++)
			{
				// copy data
				channels[c] = synth.channels[c];
				tracks[c] = synth.tracks[c];
			}
		}

		// internal constructor, does the brunt of the construction
		private Synth(AudioEngine engine, int polyphony)
		{
			// initial values
			globalTranspose = 0;
			globalVolume = 1;

			// get values
			AudioEngine = engine;
			this.polyphony = polyphony;

			// allocate a list of voices
			voices = new Voice[polyphony];

			// create the track channels with defaults
			for (int i = 0; i < MaxChannels; i++)
			{
				// create the channels and reset them
				channels[i] = new Channel { channel = i };
				channels[i].Reset();

				// create the track information for this track and reset it
				tracks[i] = new Track { track = i };
				tracks[i].Reset();

				// set the peaks to zero for the tracks
				peaks[i] = 0;
			}

			// set the channel to be a drum
			channels[DrumsChannel].isDrum = true;
			// The metronome channel is marked as a drum channel too, so it picks drum instruments
			// and its notes are not transposed.
			channels[MetronomeChannel].isDrum = true;

			// for each voice, create it and save it off
			for (int i = 0; i < polyphony; i++)
			{
				// create the voice
				Voice v = new Voice(this)
				{
					Index = i
				};

				// add to the engine
				engine.Add(v);

				// save off
				voices[i] = v;
			}

			// default for metronome 
			Metronome = true;
		}

		// give up all the voices
		public void AllNotesOff(bool force = false)
		{
			// foreach voice in the voice list
			foreach (Voice v in voices)
			{
				// give up activity
				if (v.IsActive)
				{
					if (force)
					{
						v.IsActive = false;
					}
					else
					{
						// A normal note off lets the voice release; the forced path cuts it off at
						// once.
						v.NoteOff(0);
					}
				}
			}
		}

		public void ClearPeaks()
		{
			// just zero out the data for the next cycle
			for (int i = 0; i < peaks.Length; i++)
			{
				peaks[i] = 0;
			}
		}

		// get whether or not the synth stores that channel as a drum channel
		public bool GetChannelIsDrum(int channel)
		{
			return channels[channel].isDrum;
		}

		// get the modulation of a channel
		public float GetModulation(int channel)
		{
			return channels[channel].modulation;
		}

		public float GetChannelPan(int channel)
		{
			return channels[channel].pan;
		}

		public float GetChannelPitchBend(int channel)
		{
			return channels[channel].pitchBend * channels[channel].pitchBendSensitivity;
		}

		public bool GetChannelSustain(int channel)
		{
			return channels[channel].isSustainPedalDown;
		}

		public float GetChannelVolume(int channel)
		{
			return channels[channel].volume;
		}

		public int GetGlobalTranspose()
		{
			return globalTranspose;
		}

		public float GetGlobalVolume()
		{
			return globalVolume;
		}

		public float GetPeak(int channel)
		{
			return peaks[channel];
		}

		public bool GetTrackAudible(int track)
		{
			// if the track is metronome track then send back the mute
			if (track == MetronomeChannel)
			{
				return !GetTrackMute(track);
			}

			// bool for if any tracks are solod
			bool anySolo = false;

			// find if any tracks are soloed
			for (int t = 0; t < tracks.Length; t++)
			{
				anySolo |= GetTrackSolo(t);
			}

			// something is soloed but this track is not
			if (anySolo && !GetTrackSolo(track))
			{
				// would not be audible
				return false;
			}

			// return if there is a mute
			return !GetTrackMute(track);
		}

		// get the mute flag
		public bool GetTrackMute(int track)
		{
			// return true if mute
			return tracks[track].mute;
		}

		// get the solo flag
		public bool GetTrackSolo(int track)
		{
			// return true if soloed
			return tracks[track].solo;
		}

		public int GetTrackTranspose(int track)
		{
			return tracks[track].transpose;
		}

		public float GetTrackVolume(int track)
		{
			return tracks[track].volume;
		}

		public int GetChannelBank(int channel)
		{
			return channels[channel].bank;
		}

		public int GetChannelProgram(int channel)
		{
			return channels[channel].program;
		}

		// set the bank of a channel
		public void SetChannelBank(int channel, int bank)
		{
			channels[channel].bank = bank;
		}

		// set the program of a channel
		public void SetChannelProgram(int channel, int program)
		{
			channels[channel].program = program;
		}

		// set the current modulation level 
		public void SetChannelModulation(int channel, float value)
		{
			channels[channel].modulation = value;
		}

		// whether or not the synth should treat the channel as a drum channel
		public void SetChannelIsDrum(int channel, bool value)
		{
			channels[channel].isDrum = value;
		}

		// set the pan position
		public void SetChannelPan(int channel, float value)
		{
			channels[channel].pan = value;
		}

		// set the channel volume
		public void SetChannelVolume(int channel, float value)
		{
			channels[channel].volume = value;
		}

		public void SetChannelPitchBend(int channel, float value)
		{
			channels[channel].pitchBend = value;
		}

		public void SetChannelPitchBendSensitivity(int channel, float value)
		{
			channels[channel].pitchBendSensitivity = value;
		}

		public void SetChannelSustain(int channel, bool value)
		{
			// set the sustain value
			channels[channel].isSustainPedalDown = value;

			// if its sustain is no longer active
			if (!value)
			{
				// foreach voice
				for (int i = 0; i < polyphony; i++)
				{
					// if 'i' matches the channel that is asking for sustain to release and it's being sustained, then stop it
					if (voices[i].IsSustained && voices[i].Channel == channel)
					{
						voices[i].NoteOff(0);
					}
				}
			}
		}

		public void SetGlobalTranspose(int value)
		{
			// if we are changing the global transpose, then kill all notes
			// to avoid stacking off transposed midi messages
			if (globalTranspose != value)
			{
				// The check runs before the new value is saved. Sounding voices used the old
				// transpose, so a later NoteOff could not be matched to them.
				AllNotesOff();
			}

			// save it
			globalTranspose = value;
		}

		public void SetGlobalVolume(float value)
		{
			globalVolume = value;
		}

		// set the peak value for a channel
		public void SetPeak(int channel, float value)
		{
			// track peaks globally
			float peak = peaks[channel];

			// is this a new peak?
			if (value > peak)
			{
				// new peak
				peaks[channel] = value;
			}
		}

		// set the mute flag
		public void SetTrackMute(int track, bool value)
		{
			// set mute
			tracks[track].mute = value;
		}

		// set the solo flag
		public void SetTrackSolo(int track, bool value)
		{
			// set solo
			tracks[track].solo = value;
		}

		public void SetTrackTranspose(int track, int value)
		{
			tracks[track].transpose = value;
		}

		public void SetTrackVolume(int track, float value)
		{
			tracks[track].volume = value;
		}

		// start a note on the current channel
		public void NoteOn(int channel, int note, int velocity, int offset = 0)
		{
			// if the track for this channel is muted then ignore it
			if (tracks[channel].mute)
			{
				// The mute check comes first, so muted tracks ignore even velocity-0 note offs.
				return;
			}
			// if we have a zero velocity note then turn it off
			else if (velocity == 0)
			{
				// turn off note
				NoteOff(channel, note);

				// don't continue
				return;
			}

			// find if this is supposed to be a drum channel
			bool forceDrum = channels[channel].isDrum;

			// current program
			int program = channels[channel].program;

			// find the instrument for that channel
			Instrument instrument = InstrumentBank.GetInstrument(forceDrum, channels[channel].bank, program);

			// if we didn't find the instrument, drop it
			if (instrument == null)
			{
				return;
			}

			// programs from 112 up are not transposed
			bool skipChildTranspose = program >= 112;

			// if it's a drum or one of those programs don't transpose
			int transposedNote = forceDrum | skipChildTranspose ? note : note + GetGlobalTranspose() + GetTrackTranspose(channel);

			// for each region that this instrument contains
			int regionCount = instrument.Regions.Count;
			for (int i = 0; i < regionCount; i++)
			{
				// find matching region 
				Instrument.Region r = instrument.Regions[i];

				// we found a region for it
				if (r.Matches(transposedNote, velocity))
				{
					// set the voice index to be high up in the chain
					MoveToFreeVoice();

					// start the note
					GetNextVoice().NoteOn(r, channel, note, transposedNote, velocity, offset);
				}
			}
		}

		// turn off a note
		public void NoteOff(int channel, int note, int offset = 0)
		{
			// if the track for this channel is muted then ignore it
			if (tracks[channel].mute)
			{
				return;
			}

			// go through all voices
			for (int v = 0; v < voices.Length; v++)
			{
				// get active voice
				Voice voice = voices[v];

				// only voices that are active, on, and playing this note on this channel
				if (voice.IsActive && voice.IsOn && voice.Channel == channel && voice.OriginalNote == note)
				{
					// if the channel that we're on has sustain on for it, then we need to flag sustain for this voice
					if (channels[channel].isSustainPedalDown)
					{
						// set the flag
						voices[voice.Index].IsSustained = true;
					}
					// we aren't sustaining on this channel, so we want to turn it off
					else
					{
						// turn it off
						voice.NoteOff(offset);
					}
				}
			}
		}

		// reset the synth, turning everything off
		public void Reset()
		{
			// go through all voices
			for (int v = 0; v < voices.Length; v++)
			{
				// get the voice
				Voice voice = voices[v];

				// turn off the voice
				voice.IsActive = false;
			}

			// reset all the channels (skipping the first one, 0)
			for (int c = 1; c < channels.Length; c++)
			{
				// dont' reset metronome
				if (c != MetronomeChannel)
				{
					channels[c].Reset();
				}
			}
		}

		// get the voice pool
		private Voice GetNextVoice()
		{
			// get some voice, then bumpt the index
			Voice v = voices[voiceIndex];

			// just increment the counter
			voiceIndex = voiceIndex == polyphony - 1 ? 0 : voiceIndex + 1;

			// send back the voice
			return v;
		}

		private void MoveToFreeVoice()
		{
			// if the index is still good, then do nothing
			if (voices[voiceIndex].IsActive == false)
			{
				return;
			}

			// try to locate a free voice to use from the currently playing voice
			// plus one extra check per polyphony so we don't get stuck
			for (int i = 1; i < polyphony; i++)
			{
				// calculate the offset index
				int offsetIndex = (voiceIndex + i) % polyphony;

				// if the offset has a non-active voice, we're done
				if (voices[offsetIndex].IsActive == false)
				{
					// we found a non active voice
					voiceIndex = offsetIndex;
					return;
				}
			}
		}

		// per channel settings
		private struct Channel
		{
			public int channel;
			public bool isDrum;
			public bool isSustainPedalDown;
			public float pitchBendSensitivity;
			public float pitchBend;
			public float modulation;
			public int bank;
			public int program;
			public float pan;
			public float volume;

			// back to defaults
			public void Reset()
			{
				isSustainPedalDown = false;
				pitchBend = 0;
				// A sensitivity of 2 with a full bend of 1 gives the 2 returned by
				// GetChannelPitchBend.
				pitchBendSensitivity = 2;
				modulation = 0;
				program = 0;
				bank = 0;
				pan = 0;
				volume = 1;
			}
		}

		// per track settings
		private struct Track
		{
			public int track;
			public float volume;
			public int transpose;
			public bool mute;
			public bool solo;

			// back to defaults
			public void Reset()
			{
				volume = 1;
				transpose = 0;
				mute = false;
				solo = false;
			}
		}
	}
}
