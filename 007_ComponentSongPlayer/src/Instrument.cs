using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Component_SongPlayer
{
	/// <summary>
	/// A sampled instrument read from an SFZ definition. Initialize reads the SFZ text, then asks
	/// for each sample it names; the instrument is Initialized once every sample has arrived.
	/// </summary>
	public class Instrument
	{
		// how a region's sample repeats
		public enum LoopMode
		{
			// play the sample once, stop at note off
			NoLoop,
			// play the sample (Count times) to its end, ignoring note off
			OneShot,
			// loop until the voice ends
			Continuous,
			// loop while the key is held, then play on to the end
			Sustain
		}

		// one sample over a range of keys and velocities
		public class Region
		{
			public int LoKey = 0;
			public int HiKey = 127;
			public int LoVel = 1;
			public int HiVel = 127;

			// the key at which the sample plays at its own pitch, and how far pitch follows the key (1 = a semitone per key)
			public int NoteCenter = 60;
			public float NoteTrack = 1;

			// semitones
			public int Transpose;
			public float Tune;

			// decibels and -1 (left) to 1 (right)
			public float Volume;
			public float Pan;

			public LoopMode Loop = LoopMode.NoLoop;

			// times a one-shot sample plays (0 = once); loops of a looping one (0 = endless)
			public int Count;

			// frames of the sample: play from Start, end at End, loop from LoopEnd back to LoopStart
			public int Start;
			public int End;
			public int LoopStart;
			public int LoopEnd;

			// the sample, with one frame more than it has so a voice can always read the next frame
			public int SampleRate;
			public short[] LeftData;
			public short[] RightData;

			// seconds, and the sustain level 0-1
			public float Attack;
			public float Decay;
			public float Sustain = 1;
			public float Release;

			// the sample's name and the SFZ's frame values (-1 = not given)
			internal string Sample;
			internal int sfzEnd = -1;
			internal int sfzLoopStart = -1;
			internal int sfzLoopEnd = -1;

			public bool Matches(int note, int velocity)
			{
				return note >= LoKey && note <= HiKey && velocity >= LoVel && velocity <= HiVel;
			}
		}

		private static readonly Regex TokenPattern = new Regex(@"<(\w+)>|([A-Za-z0-9_]+)=");

		private readonly object sync = new object();

		private List<Region> parsedRegions = new List<Region>();

		private int pendingSamples;

		// the regions whose sample arrived
		public List<Region> Regions { get; private set; } = new List<Region>();

		public bool Initialized { get; private set; }

		/// <summary>
		/// loadSfz is called with a reader of the SFZ stream. loadSample is called once for each
		/// sample with its path (relative, "/" separated) and a callback taking the sample as
		/// interleaved floats, its channel count and its sample rate (null data = failed).
		/// </summary>
		public void Initialize(Action<Action<Stream>> loadSfz, Action<string, Action<float[], int, int>> loadSample)
		{
			loadSfz(stream =>
			{
				using (StreamReader reader = new StreamReader(stream, Encoding.UTF8, true, 1024, true))
				{
					parsedRegions = Parse(reader.ReadToEnd());
				}

				// one request per sample, shared by the regions that play it
				Dictionary<string, List<Region>> samples = new Dictionary<string, List<Region>>();
				foreach (Region region in parsedRegions)
				{
					List<Region> list;
					if (!samples.TryGetValue(region.Sample, out list))
					{
						list = new List<Region>();
						samples[region.Sample] = list;
					}

					list.Add(region);
				}

				lock (sync)
				{
					pendingSamples = samples.Count;
				}

				if (samples.Count == 0)
				{
					Complete();
					return;
				}

				foreach (KeyValuePair<string, List<Region>> sample in samples)
				{
					List<Region> users = sample.Value;
					loadSample(sample.Key, (data, channels, sampleRate) => SetSample(users, data, channels, sampleRate));
				}
			});
		}

		private void SetSample(List<Region> users, float[] data, int channels, int sampleRate)
		{
			if (data != null && channels > 0 && data.Length >= channels)
			{
				int frames = data.Length / channels;
				short[] left = new short[frames + 1];
				short[] right = channels == 1 ? left : new short[frames + 1];

				for (int f = 0; f < frames; f++)
				{
					left[f] = ToShort(data[f * channels]);
					if (channels > 1)
					{
						right[f] = ToShort(data[f * channels + 1]);
					}
				}

				// the frame after the last one: where a loop goes back to, else the last frame again
				Region looping = users.Find(r => r.Loop == LoopMode.Continuous || r.Loop == LoopMode.Sustain);
				int next = looping != null ? Clamp(looping.sfzLoopStart, 0, frames - 1) : frames - 1;
				left[frames] = left[next];
				right[frames] = right[next];

				foreach (Region region in users)
				{
					region.SampleRate = sampleRate;
					region.LeftData = left;
					region.RightData = right;

					// SFZ end and loop_end name the last frame played; here they are exclusive
					region.Start = Clamp(region.Start, 0, frames - 1);
					region.End = region.sfzEnd >= 0 ? Clamp(region.sfzEnd + 1, region.Start + 1, frames) : frames;
					region.LoopStart = region.sfzLoopStart >= 0 ? Clamp(region.sfzLoopStart, 0, frames - 1) : 0;
					region.LoopEnd = region.sfzLoopEnd >= 0 ? Clamp(region.sfzLoopEnd + 1, 0, frames) : region.End;

					// a loop must go forward
					if (region.LoopEnd <= region.LoopStart)
					{
						region.LoopStart = 0;
						region.LoopEnd = region.End;
					}
				}
			}

			bool done;
			lock (sync)
			{
				done = --pendingSamples == 0;
			}

			if (done)
			{
				Complete();
			}
		}

		private void Complete()
		{
			Regions = parsedRegions.FindAll(r => r.LeftData != null);
			Initialized = true;
		}

		private static short ToShort(float value)
		{
			if (value > 1)
			{
				value = 1;
			}
			else if (value < -1)
			{
				value = -1;
			}

			return (short)(value * 32767);
		}

		private static int Clamp(int value, int min, int max)
		{
			return value < min ? min : value > max ? max : value;
		}

		// read the regions of an SFZ text: <global>, <group> and <region> opcodes add up in that order
		private static List<Region> Parse(string text)
		{
			List<Region> result = new List<Region>();

			Dictionary<string, string> control = new Dictionary<string, string>();
			Dictionary<string, string> global = new Dictionary<string, string>();
			Dictionary<string, string> group = new Dictionary<string, string>();
			Dictionary<string, string> region = null;
			Dictionary<string, string> current = global;

			foreach (string rawLine in text.Split('\n'))
			{
				string line = rawLine;
				int comment = line.IndexOf("//", StringComparison.Ordinal);
				if (comment != -1)
				{
					line = line.Substring(0, comment);
				}

				MatchCollection matches = TokenPattern.Matches(line);
				for (int m = 0; m < matches.Count; m++)
				{
					Match match = matches[m];

					if (match.Groups[1].Success)
					{
						// a header ends the region before it
						if (region != null)
						{
							result.Add(CreateRegion(control, global, group, region));
							region = null;
						}

						switch (match.Groups[1].Value.ToLowerInvariant())
						{
							case "control":
								current = control;
								break;
							case "global":
								global = new Dictionary<string, string>();
								group = new Dictionary<string, string>();
								current = global;
								break;
							case "group":
							case "master":
								group = new Dictionary<string, string>();
								current = group;
								break;
							case "region":
								region = new Dictionary<string, string>();
								current = region;
								break;
							default:
								// headers of no interest collect their opcodes apart
								current = new Dictionary<string, string>();
								break;
						}
					}
					else
					{
						// the value runs up to the next token (sample names may hold spaces)
						int start = match.Index + match.Length;
						int end = m + 1 < matches.Count ? matches[m + 1].Index : line.Length;
						current[match.Groups[2].Value.ToLowerInvariant()] = line.Substring(start, end - start).Trim();
					}
				}
			}

			if (region != null)
			{
				result.Add(CreateRegion(control, global, group, region));
			}

			// a region without a sample plays nothing
			result.RemoveAll(r => string.IsNullOrEmpty(r.Sample));
			return result;
		}

		private static Region CreateRegion(Dictionary<string, string> control, Dictionary<string, string> global,
			Dictionary<string, string> group, Dictionary<string, string> region)
		{
			Dictionary<string, string> opcodes = new Dictionary<string, string>(global);
			foreach (KeyValuePair<string, string> pair in group)
			{
				opcodes[pair.Key] = pair.Value;
			}

			foreach (KeyValuePair<string, string> pair in region)
			{
				opcodes[pair.Key] = pair.Value;
			}

			Region r = new Region();
			bool loopModeGiven = false;

			foreach (KeyValuePair<string, string> pair in opcodes)
			{
				string value = pair.Value;
				switch (pair.Key)
				{
					case "sample":
						string path;
						control.TryGetValue("default_path", out path);
						r.Sample = ((path ?? string.Empty) + value).Replace('\\', '/');
						break;
					case "key":
						r.LoKey = r.HiKey = r.NoteCenter = ParseKey(value, r.NoteCenter);
						break;
					case "lokey":
						r.LoKey = ParseKey(value, r.LoKey);
						break;
					case "hikey":
						r.HiKey = ParseKey(value, r.HiKey);
						break;
					case "pitch_keycenter":
						r.NoteCenter = ParseKey(value, r.NoteCenter);
						break;
					case "lovel":
						r.LoVel = (int)ParseFloat(value, r.LoVel);
						break;
					case "hivel":
						r.HiVel = (int)ParseFloat(value, r.HiVel);
						break;
					case "pitch_keytrack":
						r.NoteTrack = ParseFloat(value, 100) / 100f;
						break;
					case "transpose":
						r.Transpose = (int)ParseFloat(value, 0);
						break;
					case "tune":
						r.Tune = ParseFloat(value, 0) / 100f;
						break;
					case "volume":
						r.Volume = ParseFloat(value, 0);
						break;
					case "pan":
						r.Pan = ParseFloat(value, 0) / 100f;
						break;
					case "offset":
						r.Start = (int)ParseFloat(value, 0);
						break;
					case "end":
						r.sfzEnd = (int)ParseFloat(value, -1);
						break;
					case "loop_start":
					case "loopstart":
						r.sfzLoopStart = (int)ParseFloat(value, -1);
						break;
					case "loop_end":
					case "loopend":
						r.sfzLoopEnd = (int)ParseFloat(value, -1);
						break;
					case "count":
						r.Count = (int)ParseFloat(value, 0);
						break;
					case "loop_mode":
					case "loopmode":
						loopModeGiven = true;
						switch (value)
						{
							case "one_shot":
								r.Loop = LoopMode.OneShot;
								break;
							case "loop_continuous":
								r.Loop = LoopMode.Continuous;
								break;
							case "loop_sustain":
								r.Loop = LoopMode.Sustain;
								break;
							default:
								r.Loop = LoopMode.NoLoop;
								break;
						}
						break;
					case "ampeg_attack":
						r.Attack = ParseFloat(value, 0);
						break;
					case "ampeg_decay":
						r.Decay = ParseFloat(value, 0);
						break;
					case "ampeg_sustain":
						r.Sustain = ParseFloat(value, 100) / 100f;
						break;
					case "ampeg_release":
						r.Release = ParseFloat(value, 0);
						break;
				}
			}

			// loop points without a loop mode loop the sample
			if (!loopModeGiven && r.sfzLoopEnd > 0)
			{
				r.Loop = LoopMode.Continuous;
			}

			return r;
		}

		private static float ParseFloat(string value, float fallback)
		{
			float result;
			return float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : fallback;
		}

		// a key as a number or a note name, c4 being middle C (60)
		private static int ParseKey(string value, int fallback)
		{
			int number;
			if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
			{
				return number;
			}

			Match match = Regex.Match(value.ToLowerInvariant(), @"^([a-g])([#b]?)(-?\d+)$");
			if (!match.Success)
			{
				return fallback;
			}

			int pitchClass = "c d ef g a b".IndexOf(match.Groups[1].Value[0]);
			if (match.Groups[2].Value == "#")
			{
				pitchClass++;
			}
			else if (match.Groups[2].Value == "b")
			{
				pitchClass--;
			}

			return (int.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture) + 1) * 12 + pitchClass;
		}
	}
}
