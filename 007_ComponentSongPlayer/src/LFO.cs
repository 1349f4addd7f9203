/*
 * Generates a triangle wave between -depth and +depth; Initialize sets frequency and depth and
 * restarts phase at zero, and each Advance returns the current value before stepping phase.
 */
namespace Component_SongPlayer
{
	public class LFO
	{
		private float depth;
		private float frequency;
		private float phase;

		/// <summary>
		/// When phase times frequency is 0 the result is -depth, at 0.5 it is +depth, and at 1 it
		/// is back to -depth.
		/// </summary>
		public float Advance(float increment)
		{
			// calc value
			float val = (MathHelper.Abs(2 * (phase * frequency - MathHelper.Floor(phase * frequency + 0.5f))) * depth * 2) - depth;

			// advance phase
			phase += increment;

			// send back value
			return val;
		}

		public void Initialize(float frequency, float depth)
		{
			// save off values
			this.frequency = frequency;
			this.depth = depth;
			this.phase = 0;
		}
	}
}
