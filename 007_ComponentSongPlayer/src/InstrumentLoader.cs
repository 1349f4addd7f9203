/*
 * Declares how instruments are checked, loaded asynchronously through a callback, and refreshed.
 */
using System;

namespace Component_SongPlayer
{
	public interface InstrumentLoader
	{
		bool CanLoad(BankProgramIndex index);
		void Load(BankProgramIndex index, Action<Instrument> callback);
		void Refresh();
	}
}
