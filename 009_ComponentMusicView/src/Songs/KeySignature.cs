/*
 * Represents a musical key as a count of sharps (positive) or flats (negative) plus a major/minor
 * flag, with the tonic's pitch class worked out once in the constructor. Equality, hashing and
 * both operators compare only the two stored inputs. That is consistent because BaseNote is a pure
 * function of them. Transpose moves the key around the circle of fifths and folds the result back
 * into a six-flats-to-five-sharps window, and ToString names the key for display.
 */
using System;

namespace Component_MusicView.Songs
{
    [Serializable]
    public struct KeySignature : IEquatable<KeySignature>
    {
        /// <summary>
        /// Sharps when positive, flats when negative; the lookups in this struct cover -7 to 7.
        /// </summary>
        public readonly int SharpsFlats;
        /// <summary>
        /// 0 means major; every other value is treated as minor by CalculateBaseNote and ToString.
        /// </summary>
        public readonly int MajorMinor;
        /// <summary>
        /// Pitch class of the tonic, 0 for C up to 11 for B. For example, 2 sharps major gives 2
        /// (D) and 0 minor gives 9 (A).
        /// </summary>
        public readonly int BaseNote;

        public KeySignature(int sharpsFlats, int majorMinor)
        {
            SharpsFlats = sharpsFlats;
            MajorMinor = majorMinor;
            BaseNote = CalculateBaseNote(sharpsFlats, majorMinor);
        }

        /// <summary>
        /// C major: no sharps or flats and MajorMinor 0.
        /// </summary>
        public static KeySignature Default = new KeySignature(0, 0);

        /// <summary>
        /// BaseNote is left out because it is derived from the two compared fields.
        /// </summary>
        public bool Equals(KeySignature other)
        {
            return SharpsFlats == other.SharpsFlats && MajorMinor == other.MajorMinor;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) 
                return false;
            
            return obj is KeySignature && Equals((KeySignature) obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets SharpsFlats * 397 wrap instead of throwing in a checked context; the
            // odd prime multiplier keeps the two fields from cancelling in the XOR.
            unchecked
            {
                return (SharpsFlats * 397) ^ MajorMinor;
            }
        }

        public static bool operator ==(KeySignature left, KeySignature right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(KeySignature left, KeySignature right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// One semitone up is seven fifths up, which modulo 12 is five fifths down, hence -5 per
        /// semitone. Example: G major (1) up 2 gives 1 - 10 = -9, and the second loop adds 12 to
        /// reach 3, A major. The loops leave a value in -5..6 and the last step turns 6 into -6, so
        /// results never exceed five sharps or six flats. The mode is kept unchanged.
        /// </summary>
        public static KeySignature Transpose(KeySignature keySignature, int transpose)
        {
            var majorMinor = keySignature.MajorMinor;
            var sharpFlat = keySignature.SharpsFlats + transpose * -5;

            while (sharpFlat >= 7)
            {
                sharpFlat -= 12;
            }

            while (sharpFlat <= -6)
            {
                sharpFlat += 12;
            }

            // Example: F major (-1) up one semitone gives -6, the second loop makes it 6, and this
            // line returns it to -6, Gb major.
            if (sharpFlat >= 6) sharpFlat -= 12;

            return new KeySignature(sharpFlat, majorMinor);
        }

        /// <summary>
        /// A major key moves 7 semitones per sharp modulo 12, so -2 gives 10 (Bb) and 3 gives 9
        /// (A). Minor entries are the major value plus 9, the relative minor, so 0 gives 9 (A). Cb
        /// and B major both give 11. Any count outside -7..7 falls through to 0.
        /// </summary>
        private static int CalculateBaseNote(int sharpsFlats, int majorMinor)
        {
            if (majorMinor == 0)
            {
                switch (sharpsFlats)
                {
                    case -7:
                        return 11;

                    case -6:
                        return 6;

                    case -5:
                        return 1;

                    case -4:
                        return 8;

                    case -3:
                        return 3;

                    case -2:
                        return 10;

                    case -1:
                        return 5;

                    case 0:
                        return 0;

                    case 1:
                        return 7;

                    case 2:
                        return 2;

                    case 3:
                        return 9;

                    case 4:
                        return 4;

                    case 5:
                        return 11;

                    case 6:
                        return 6;

                    case 7:
                        return 1;

                     default:
                        break;
                }
            }
            else
            {
                switch (sharpsFlats)
                {
                    case -7:
                        return 8;

                    case -6:
                        return 3;

                    case -5:
                        return 10;

                    case -4:
                        return 5;

                    case -3:
                        return 0;

                    case -2:
                        return 7;

                    case -1:
                        return 2;

                    case 0:
                        return 9;

                    case 1:
                        return 4;

                    case 2:
                        return 11;

                    case 3:
                        return 6;

                    case 4:
                        return 1;

                    case 5:
                        return 8;

                    case 6:
                        return 3;

                    case 7:
                        return 10;
                }
            }

            return 0;
        }

        /// <summary>
        /// Spells sharps for positive counts and flats for negative ones; counts outside -7..7 fall
        /// back to "C major" whatever the mode.
        /// </summary>
        public override string ToString()
        {
            if (MajorMinor == 0)
            {
                switch (SharpsFlats)
                {
                    case -7:
                        return "Cb major";

                    case -6:
                        return "Gb major";

                    case -5:
                        return "Db major";

                    case -4:
                        return "Ab major";

                    case -3:
                        return "Eb major";

                    case -2:
                        return "Bb major";

                    case -1:
                        return "F major";

                    case 0:
                        return "C major";

                    case 1:
                        return "G major";

                    case 2:
                        return "D major";

                    case 3:
                        return "A major";

                    case 4:
                        return "E major";

                    case 5:
                        return "B major";

                    case 6:
                        return "F# major";

                    case 7:
                        return "C# major";

                    default:
                        break;
                }
            }
            else
            {
                switch (SharpsFlats)
                {
                    case -7:
                        return "Ab minor";

                    case -6:
                        return "Eb minor";

                    case -5:
                        return "Bb minor";

                    case -4:
                        return "F minor";

                    case -3:
                        return "C minor";

                    case -2:
                        return "G minor";

                    case -1:
                        return "D minor";

                    case 0:
                        return "A minor";

                    case 1:
                        return "E minor";

                    case 2:
                        return "B minor";

                    case 3:
                        return "F# minor";

                    case 4:
                        return "C# minor";

                    case 5:
                        return "G# minor";

                    case 6:
                        return "D# minor";

                    case 7:
                        return "A# minor";

                    default:
                        break;
                }
            }

            return "C major";
        }
    }
}
