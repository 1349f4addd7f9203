/*
 * Value type for a time signature, compared by numerator and denominator. Beats gives its length
 * in quarter notes; for example, 6/8 gives 3 and 3/2 gives 6.
 */
using System;

namespace Component_MusicView.Songs
{
	[Serializable]
	public struct TimeSignature : IEquatable<TimeSignature>
	{
		public static TimeSignature Default = new TimeSignature { Numerator = 4, Denominator = 4 };
		public int Numerator;
		public int Denominator;

		public float Beats
		{
			get
			{
				return this.Numerator * (4f / this.Denominator);
			}
		}

		public bool Equals(TimeSignature other)
		{
			return this.Numerator == other.Numerator && this.Denominator == other.Denominator;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}

			return obj is TimeSignature && this.Equals((TimeSignature)obj);
		}

		public override int GetHashCode()
		{
			// Mixes both fields, so signatures that are equal under Equals also hash alike.
			return (this.Numerator * 397) ^ this.Denominator;
		}

		public static bool operator ==(TimeSignature left, TimeSignature right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(TimeSignature left, TimeSignature right)
		{
			return !left.Equals(right);
		}

		public override string ToString()
		{
			return this.Numerator + "/" + this.Denominator;
		}
	}
}
