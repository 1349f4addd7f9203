/*
 * Plays one note of a sampled instrument region, mixing resampled stereo sample data into either a
 * float buffer or an interleaved 16-bit PCM buffer. NoteOn captures the region, gains, pan, pitch
 * step and envelope settings. Process or ProcessPcm then advances a fractional read phase through
 * the sample arrays on each block, applying pitch bend and LFO modulation read from the synth once
 * per block. The envelope is evaluated every ControlRate frames, and its gain is ramped linearly
 * in between. The voice deactivates itself when the envelope goes idle, a non-looping sample
 * passes its end, or the track becomes inaudible.
 */
using System;

namespace Component_SongPlayer
{
	public class Voice : AudioNode
	{
		private readonly Envelope envelope = new Envelope();

		private readonly Synth synth;
		private double baseIncrement;
		/// <summary>
		/// Frames between envelope.Process calls; the 128 divisors in NoteOn's envelope rates and
		/// in the per-frame gain ramp match it.
		/// </summary>
		private const int ControlRate = 128;
		public int Channel;

		private float baseVoiceGain;
		private double end;
		private bool envelopeFinished;

		private float envelopeGain;

		/// <summary>
		/// Per-frame step that moves envelopeGain linearly to the envelope's latest output over one
		/// control period.
		/// </summary>
		private float envelopeIncrement;
		/// <summary>
		/// Set when NoteOff asks for a release later than the pending start offset; the release is
		/// then applied after the next processed block.
		/// </summary>
		private bool executeDelayedNoteOff;

		private int frameCounter;
		public int Index;
		public bool IsOn;
		public bool IsSustained;
		private readonly LFO lfo = new LFO();
		private bool isLooping;
		private short[] leftData;
		/// <summary>
		/// Remaining loop wraps; a value of zero at NoteOn means looping without limit, since the
		/// countdown only runs while the value is positive.
		/// </summary>
		private int loopCount;
		private double loopEnd;
		private double loopStart;
		private double loopWidth;
		public int OriginalNote;

		/// <summary>
		/// Frame within the next block at which playback starts; the first processed block consumes
		/// it and resets it to 0.
		/// </summary>
		private int offset;

		private double phase;

		private Instrument.Region region;
		private short[] rightData;
		private float voiceGainL = 0.25f;
		private float voiceGainR = 0.25f;

		public Voice(Synth synth)
		{
			this.synth = synth;
			IsActive = false;
		}

		/// <summary>
		/// OneShot regions ignore the release and keep playing. Sustain regions stop looping so the
		/// sample runs on to its end, and the envelope gate closes to start the release.
		/// </summary>
		public void NoteOff(int offset)
		{
			// Any offset greater than the stored start offset defers the release to the end of the
			// next processed block.
			if (offset > this.offset)
			{
				executeDelayedNoteOff = true;
				return;
			}

			if (region.Loop == Instrument.LoopMode.OneShot)
			{
				return;
			}

			if (region.Loop == Instrument.LoopMode.Sustain)
			{
				isLooping = false;
			}

			IsOn = false;
			envelope.Gate(false);
			IsSustained = false;
		}

		/// <summary>
		/// A null region is stored and the method returns, leaving IsActive as it was.
		/// </summary>
		public void NoteOn(Instrument.Region region, int channel, int originalNote, int transposedNote, int velocity,
			int offset)
		{
			this.region = region;
			if (this.region == null)
			{
				return;
			}

			executeDelayedNoteOff = false;
			Channel = channel;
			OriginalNote = originalNote;

			IsSustained = false;
			IsOn = true;
			this.offset = offset;

			// Gains are captured once here, so later changes to global, track or channel volume do
			// not alter this voice's level.
			var voiceGain = Volume.Calculate(velocity, this.region.Volume);
			var globalVolume = synth.GetGlobalVolume();
			var trackVolume = synth.GetTrackVolume(channel);
			var channelVolume = synth.GetChannelVolume(channel);

			baseVoiceGain = voiceGain * trackVolume * channelVolume * globalVolume;

			loopCount = this.region.Count;

			// OneShot regions loop only when Count exceeds 1, then play on to End once the count
			// runs out.
			isLooping = this.region.Loop == Instrument.LoopMode.Continuous ||
				    this.region.Loop == Instrument.LoopMode.Sustain ||
				    (this.region.Loop == Instrument.LoopMode.OneShot && loopCount > 1);

			loopStart = this.region.LoopStart;
			loopEnd = this.region.LoopEnd;
			loopWidth = loopEnd - loopStart;

			phase = this.region.Start;

			end = this.region.End;

			float pannerL;
			float pannerR;
			// The final gain for each side multiplies the region's constant-power pan by the
			// channel's balance.
			Pan.ConstantPower(this.region.Pan, out pannerL, out pannerR);

			float pannerX;
			float pannerY;
			float panChannel = synth.GetChannelPan(channel);
			Pan.Balance(panChannel, out pannerX, out pannerY);

			voiceGainL = baseVoiceGain * pannerL * pannerX;
			voiceGainR = baseVoiceGain * pannerR * pannerY;

			lfo.Initialize(5.0f, 0.5f);

			// Pitch offset in semitones, e.g. transposedNote 62, NoteCenter 60, NoteTrack 1,
			// Transpose 0 and Tune 0 give 2; a NoteTrack of 0 keeps every note at the region's own
			// pitch.
			float region0 = (transposedNote - this.region.NoteCenter) * this.region.NoteTrack;
			float region1 = this.region.Transpose + this.region.Tune;
			baseIncrement = Frequency.SemitonesDouble(region0 + region1);
			// Corrects for a sample-rate mismatch: a 22050 Hz region on a 44100 Hz engine halves
			// the step per output frame.
			baseIncrement *= (double) this.region.SampleRate / synth.AudioEngine.SampleRate;

			leftData = this.region.LeftData;
			rightData = this.region.RightData;

			envelopeGain = 0.0f;
			// Starting at 127 makes the first frame reach ControlRate, so the envelope is
			// evaluated before any sample is written.
			frameCounter = 127;

			envelope.Reset();
			envelope.AttackRate = this.region.Attack * synth.AudioEngine.SampleRate / 128f;
			envelope.DecayRate = this.region.Decay * synth.AudioEngine.SampleRate / 128f;
			envelope.ReleaseRate = this.region.Release * synth.AudioEngine.SampleRate / 128f;
			envelope.SustainLevel = this.region.Sustain;
			envelope.Gate(true);
			envelopeFinished = false;

			IsActive = true;
		}

		/// <summary>
		/// Only stereo buffers are rendered; other channel counts leave the buffer untouched. An
		/// inaudible track deactivates the voice rather than pausing it.
		/// </summary>
		public override void Process(float[] data, int channels, int sampleRate)
		{
			if (!IsActive)
			{
				return;
			}

			if (!synth.GetTrackAudible(Channel))
			{
				IsActive = false;
				return;
			}

			if (channels == 2)
			{
				ProcessStereo(data, sampleRate);
			}
		}

		/// <summary>
		/// PCM counterpart of Process, with the same activity and track checks, mixing into count
		/// shorts starting at offset.
		/// </summary>
		public override void ProcessPcm(short[] data, int dataLength, int offset, int count, int channels,
			int sampleRate)
		{
			if (!IsActive)
			{
				return;
			}

			if (!synth.GetTrackAudible(Channel))
			{
				IsActive = false;
				return;
			}

			if (channels == 2)
			{
				ProcessStereoPcm(data, dataLength, offset, count, sampleRate);
			}
		}

		private void ProcessStereo(float[] data, int sampleRate)
		{
			var frames = data.Length / 2;

			float bend = synth.GetChannelPitchBend(Channel);

			var timeInSeconds = (float) frames / (float) sampleRate;
			var modulation = synth.GetModulation(Channel);
			var lfoOutput = lfo.Advance(timeInSeconds) * modulation;

			// Pitch bend and LFO are read once per block, so pitch changes take effect only at
			// block boundaries.
			float pitch = bend + lfoOutput;

			var increment = baseIncrement * Frequency.SemitonesDouble(pitch);

			// Frames before the note-on offset are skipped; clearing offset means later blocks
			// start at frame 0.
			var startIx = offset;
			var ix = startIx * 2;
			offset = 0;

			// Reports the gain at the start of the block as the channel's peak.
			synth.SetPeak(Channel, envelopeGain * baseVoiceGain);

			for (var p = startIx; p < frames; ++p)
			{
				// Process the envelope at a fixed rate.
				if (++frameCounter == ControlRate)
				{
					// Calculate the amount to adjust the envelope gain during
					// the next several samples until the next invocation of
					// this block.
					envelopeIncrement = (envelope.Process() - envelopeGain) / 128f;

					var state = envelope.State;

					envelopeFinished = (state == Envelope.EnvelopeState.Idle);

					frameCounter = 0;
				}

				if (envelopeFinished)
				{
					IsActive = false;
					break;
				}

				// Linear interpolation.
				var index1 = (int) phase;
				var index2 = index1 + 1;

				var alpha = phase - index1;
				var beta = 1.0 - alpha;

				// Dividing the weights by 32767 maps the 16-bit samples to about -1..1; e.g. phase
				// 10.25 mixes 0.75 of sample 10 with 0.25 of sample 11.
				beta /= 32767;
				alpha /= 32767;

				// Sum both stereo channels at once.
				var leftOutput = (float) (leftData[index1] * beta + leftData[index2] * alpha) * envelopeGain *
						 voiceGainL;
				var rightOutput = (float) (rightData[index1] * beta + rightData[index2] * alpha) * envelopeGain *
						  voiceGainR;

				// Output is added to what other voices already wrote, with no clamping in the
				// float path.
				data[ix++] += (float) leftOutput;
				data[ix++] += (float) rightOutput;

				// Increment the envelope gain by the scalar calculated earlier.
				envelopeGain += envelopeIncrement;

				// Increment the playback phase;
				phase += increment;

				// Looping.
				if (isLooping)
				{
					if (phase >= loopEnd)
					{
						// Wraps back into the loop by whole loop widths; e.g. loopStart 100,
						// loopEnd 200 and phase 201.5 give 101.5.
						while (phase >= loopEnd)
						{
							phase -= loopWidth;
						}

						// Count down the remaining loops.
						if (loopCount > 0)
						{
							--loopCount;
							if (loopCount == 0)
							{
								isLooping = false;
							}
						}
					}
				}
				else
				{
					if (phase >= end)
					{
						IsActive = false;
						break;
					}
				}
			}

			// The deferred release runs after the block, so the whole block plays before the gate
			// closes.
			if (executeDelayedNoteOff)
			{
				NoteOff(0);
				executeDelayedNoteOff = false;
			}
		}

		private void ProcessStereoPcm(short[] data, int dataLength, int dataOffset, int dataCount, int sampleRate)
		{
			// Don't read beyond the end.
			if (dataOffset + dataCount > dataLength)
			{
				// Trims dataCount so offset plus count never exceeds dataLength; e.g. length 100,
				// offset 90 and count 20 leave a count of 10.
				dataCount -= (dataOffset + dataCount) - dataLength;
			}

			if (dataCount <= 0)
			{
				return;
			}

			// Two shorts make one stereo frame.
			var frames = dataCount / 2;

			float bend = synth.GetChannelPitchBend(Channel);
			var timeInSeconds = (float) frames / (float) sampleRate;
			var modulation = synth.GetModulation(Channel);
			var lfoOutput = lfo.Advance(timeInSeconds) * modulation;

			float pitch = bend + lfoOutput;

			var increment = baseIncrement * Frequency.SemitonesDouble(pitch);

			var startIx = offset;
			// Frames count from dataOffset, so writing begins at dataOffset plus two shorts per
			// skipped frame.
			var ix = startIx * 2 + dataOffset;
			offset = 0;

			for (var p = startIx; p < frames; ++p)
			{
				// Process the envelope at a fixed rate.
				if (++frameCounter == ControlRate)
				{
					// Calculate the amount to adjust the envelope gain during
					// the next several samples until the next invocation of
					// this block.
					envelopeIncrement = (envelope.Process() - envelopeGain) / 128f;

					var state = envelope.State;

					envelopeFinished = (state == Envelope.EnvelopeState.Idle);

					frameCounter = 0;
				}

				if (envelopeFinished)
				{
					IsActive = false;
					break;
				}

				// Linear interpolation.
				var index1 = (int) phase;
				var index2 = index1 + 1;

				var alpha = phase - index1;
				var beta = 1.0 - alpha;

				beta /= 32767;
				alpha /= 32767;

				// Sum both stereo channels at once.
				var newLeft = (leftData[index1] * beta + leftData[index2] * alpha) * envelopeGain *
					      voiceGainL;
				var newRight = (rightData[index1] * beta + rightData[index2] * alpha) * envelopeGain * voiceGainR;

				// Existing PCM is decoded, the voice is added and the sum is clamped to -1..1
				// before re-encoding; e.g. 16384 (about 0.5) plus 0.7 clips to 32767.
				float decodedLeft = data[ix] / 32767.0f;
				float decodedRight = data[ix + 1] / 32767.0f;

				var left = decodedLeft + newLeft;
				if (left < -1.0)
				{
					left = -1.0;
				}

				if (left > 1.0)
				{
					left = 1.0;
				}

				var right = decodedRight + newRight;
				if (right < -1.0)
				{
					right = -1.0;
				}

				if (right > 1.0)
				{
					right = 1.0;
				}

				data[ix] = (short) (left * 32767.0);
				data[ix + 1] = (short) (right * 32767.0);

				ix += 2;

				// Increment the envelope gain by the scalar calculated earlier.
				envelopeGain += envelopeIncrement;

				// Increment the playback phase;
				phase += increment;

				// Looping.
				if (isLooping)
				{
					if (phase >= loopEnd)
					{
						while (phase >= loopEnd)
						{
							phase -= loopWidth;
						}

						// Count down the remaining loops.
						if (loopCount > 0)
						{
							--loopCount;
							if (loopCount == 0)
							{
								isLooping = false;
							}
						}
					}
				}
				else
				{
					if (phase >= end)
					{
						IsActive = false;
						break;
					}
				}
			}

			if (executeDelayedNoteOff)
			{
				NoteOff(0);
				executeDelayedNoteOff = false;
			}
		}
	}
}
