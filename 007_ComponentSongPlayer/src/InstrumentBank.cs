using System;
using System.Collections.Generic;
using System.Linq;

namespace Component_SongPlayer
{
	// the instruments loaded for the synth, through its loaders
	public class InstrumentBank
	{
		private readonly InstrumentLoader[] loaders;

		// read on the audio thread, written when loads complete
		private readonly Dictionary<BankProgramIndex, Instrument> instruments = new Dictionary<BankProgramIndex, Instrument>();

		public InstrumentBank(InstrumentLoader[] loaders)
		{
			this.loaders = loaders ?? new InstrumentLoader[0];
		}

		// the loaded instrument, or null
		public Instrument GetInstrument(bool isDrum, int bank, int program)
		{
			Instrument instrument;
			lock (instruments)
			{
				instruments.TryGetValue(new BankProgramIndex(bank, program, isDrum), out instrument);
			}

			return instrument;
		}

		public bool CanLoadInstrument(BankProgramIndex index)
		{
			return loaders.Any(l => l.CanLoad(index));
		}

		public void RefreshLoaders()
		{
			foreach (InstrumentLoader loader in loaders)
			{
				loader.Refresh();
			}
		}

		/// <summary>
		/// Keeps the instruments of the given indices and lets go of the others, loading those not
		/// loaded yet from the first loader that can. Indices no loader can give are left out. The
		/// callback gets false if a loader failed to give an instrument it said it could.
		/// </summary>
		public void LoadInstruments(IEnumerable<BankProgramIndex> indices, Action<bool> callback)
		{
			HashSet<BankProgramIndex> wanted = new HashSet<BankProgramIndex>(indices);

			List<KeyValuePair<BankProgramIndex, InstrumentLoader>> toLoad = new List<KeyValuePair<BankProgramIndex, InstrumentLoader>>();
			lock (instruments)
			{
				foreach (BankProgramIndex index in instruments.Keys.Where(k => !wanted.Contains(k)).ToList())
				{
					instruments.Remove(index);
				}

				foreach (BankProgramIndex index in wanted)
				{
					InstrumentLoader loader = instruments.ContainsKey(index) ? null : loaders.FirstOrDefault(l => l.CanLoad(index));
					if (loader != null)
					{
						toLoad.Add(new KeyValuePair<BankProgramIndex, InstrumentLoader>(index, loader));
					}
				}
			}

			if (toLoad.Count == 0)
			{
				callback(true);
				return;
			}

			int pending = toLoad.Count;
			bool success = true;

			foreach (KeyValuePair<BankProgramIndex, InstrumentLoader> load in toLoad)
			{
				BankProgramIndex index = load.Key;
				load.Value.Load(index, instrument =>
				{
					bool done;
					lock (instruments)
					{
						if (instrument != null)
						{
							instruments[index] = instrument;
						}
						else
						{
							success = false;
						}

						done = --pending == 0;
					}

					if (done)
					{
						callback(success);
					}
				});
			}
		}
	}
}
