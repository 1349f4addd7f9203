namespace Component_SongPlayer
{
	// the song player's clock: the tempo at the play position and the speed it is played at
	public class Clock
	{
		private readonly int sampleRate;

		public Clock(int sampleRate)
		{
			this.sampleRate = sampleRate;
			Speed = 1;
			Tempo = 120;
		}

		// 1 = the song's own tempo
		public float Speed { get; set; }

		// beats per minute of the song at the play position, before speed
		public float Tempo { get; internal set; }

		// how far one output frame moves the song
		internal double GetTicksPerFrame(int ticksPerBeat)
		{
			return Tempo * Speed * ticksPerBeat / (60.0 * sampleRate);
		}
	}
}
