namespace Component_SongPlayer
{
	// ADSR envelope, processed once per control step. The rates are lengths in control steps
	// (below one step a stage is instant).
	public class Envelope
	{
		public enum EnvelopeState
		{
			Idle,
			Attack,
			Decay,
			Sustain,
			Release
		}

		public float AttackRate;
		public float DecayRate;
		public float ReleaseRate;
		public float SustainLevel;

		private float output;
		private float releaseStep;

		public EnvelopeState State { get; private set; }

		public void Reset()
		{
			State = EnvelopeState.Idle;
			output = 0;
		}

		public void Gate(bool on)
		{
			if (on)
			{
				State = EnvelopeState.Attack;
			}
			else if (State != EnvelopeState.Idle)
			{
				// release from wherever the level is now
				releaseStep = ReleaseRate >= 1 ? output / ReleaseRate : output;
				State = EnvelopeState.Release;
			}
		}

		// advance one control step and give the level (0-1)
		public float Process()
		{
			switch (State)
			{
				case EnvelopeState.Attack:
					output += AttackRate >= 1 ? 1 / AttackRate : 1;
					if (output >= 1)
					{
						output = 1;
						State = EnvelopeState.Decay;
					}
					break;

				case EnvelopeState.Decay:
					output -= DecayRate >= 1 ? (1 - SustainLevel) / DecayRate : 1;
					if (output <= SustainLevel)
					{
						output = SustainLevel;
						// nothing is left to hear when the sustain level is zero
						State = SustainLevel > 0 ? EnvelopeState.Sustain : EnvelopeState.Idle;
					}
					break;

				case EnvelopeState.Sustain:
					output = SustainLevel;
					break;

				case EnvelopeState.Release:
					output -= releaseStep;
					if (output <= 0 || releaseStep <= 0)
					{
						output = 0;
						State = EnvelopeState.Idle;
					}
					break;
			}

			return output;
		}
	}
}
