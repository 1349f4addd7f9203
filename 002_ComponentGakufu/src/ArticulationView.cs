/*
 * Turns an articulation element name into one or more sprite views taken from the music font's
 * articulation glyphs. Create is the entry point. It expands "detached-legato" into a staccato
 * plus a tenuto and returns null for unknown names. It forces some marks upward and flips fermatas
 * in a second voice. It also records MustBeOutside. The direction is passed by ref, so the caller
 * sees the adjusted value. The sprite is looked up before the base constructor runs, so the final
 * direction picks the glyph.
 */
using System.Collections.Generic;
using Component_Vector;
using UnityEngine;

namespace Component_Gakufu {
    public class ArticulationView : VectorSprite {
        /// <summary>
        /// Names whose direction Create sets to 1 whatever the caller passed; strong-accent is here
        /// but not in AlwaysOutside.
        /// </summary>
        static readonly HashSet<string> AlwaysAbove = new HashSet<string> {
                                                                              "strong-accent",
                                                                              "open",
                                                                              "closed",
                                                                              "snap-pizzicato",
                                                                              "up-bow",
                                                                              "down-bow",
                                                                              "breath-mark",
                                                                              "caesura"
                                                                          };

        /// <summary>
        /// Names that get MustBeOutside true; unlike AlwaysAbove this set also holds the three
        /// fermatas.
        /// </summary>
        static readonly HashSet<string> AlwaysOutside = new HashSet<string> {
                                                                                "open",
                                                                                "closed",
                                                                                "snap-pizzicato",
                                                                                "up-bow",
                                                                                "down-bow",
                                                                                "fermata-normal",
                                                                                "fermata-angled",
                                                                                "fermata-square",
                                                                                "breath-mark",
                                                                                "caesura"
                                                                            };

        /// <summary>
        /// Fermatas get their direction from the voice rather than a fixed value.
        /// </summary>
        static readonly HashSet<string> FermataNames = new HashSet<string> {
                                                                               "fermata-normal",
                                                                               "fermata-angled",
                                                                               "fermata-square"
                                                                           };

        /// <summary>
        /// Names Create accepts; "detached-legato" is listed but is handled before this set is
        /// checked.
        /// </summary>
        static readonly HashSet<string> ValidElementNames = new HashSet<string> {
                                                                                   "accent",
                                                                                   "detached-legato",
                                                                                   "staccato",
                                                                                   "tenuto",
                                                                                   "staccatissimo",
                                                                                   "spiccato",
                                                                                   "strong-accent",
                                                                                   "open",
                                                                                   "closed",
                                                                                   "snap-pizzicato",
                                                                                   "up-bow",
                                                                                   "down-bow",
                                                                                   "fermata-normal",
                                                                                   "fermata-angled",
                                                                                   "fermata-square",
                                                                                   "breath-mark",
                                                                                   "caesura"
                                                                               };

        /// <summary>
        /// Set only by the private constructor; views built through the public constructor keep the
        /// default false.
        /// </summary>
        public readonly bool MustBeOutside;
        /// <summary>
        /// Also set only by the private constructor, so the public constructor leaves it at 0 even
        /// though it passes a scale to the base.
        /// </summary>
        public readonly float Scale;

        /// <summary>
        /// Passes an anchor to the base but sets neither MustBeOutside nor Scale.
        /// </summary>
        public ArticulationView(
            MusicFont musicFont,
            string elementName,
            int direction,
            float scale,
            Vector2 anchor)
            : base(GetSprite(musicFont, elementName, direction), Vector2.zero, scale, anchor) { }

        /// <summary>
        /// Used only by Create, which has already settled the direction and the outside flag.
        /// </summary>
        ArticulationView(
            MusicFont musicFont,
            string elementName,
            int direction,
            bool mustBeOutside,
            float scale = 1f)
            : base(GetSprite(musicFont, elementName, direction), Vector2.zero, scale) {
            MustBeOutside = mustBeOutside;
            Scale = scale;
        }

        public static IList<ArticulationView> Create(
            MusicFont musicFont,
            string elementName,
            ref int direction,
            float scale,
            bool isSecondVoice) {
            // Detached legato becomes two stacked views, both with MustBeOutside false, and the
            // ref direction is left unchanged.
            if (elementName == "detached-legato") {
                return new[] {new ArticulationView(musicFont, "staccato", direction, false, scale),
                                 new ArticulationView(musicFont, "tenuto", direction, false, scale)};
            }

            // Unknown names give null and leave direction untouched, so callers must check for
            // null.
            if (!ValidElementNames.Contains(elementName)) {
                return null;
            }

            // For example, "up-bow" passed with direction -1 leaves with direction 1 for both the
            // glyph and the caller.
            if (AlwaysAbove.Contains(elementName)) {
                direction = 1;
            }

            else if (FermataNames.Contains(elementName)) {
                // A first-voice fermata always points up. A second-voice fermata negates the
                // incoming value, so -1 becomes 1 and 1 becomes -1.
                if (!isSecondVoice) {
                    direction = 1;
                }
                else {
                    direction *= -1;
                }
            }

            bool mustBeOutside = AlwaysOutside.Contains(elementName);
            var view = new ArticulationView(musicFont, elementName, direction, mustBeOutside, scale);

            // Returned as a one-element array so callers handle single and split articulations the
            // same way.
            return new ArticulationView[] {view};
        }

        /// <summary>
        /// Static because it is evaluated in the base constructor call, before the instance exists.
        /// </summary>
        static Sprite GetSprite(MusicFont musicFont, string elementName, int direction) {
            return musicFont.Articulations.GetSprite(elementName, direction);
        }
    }
}
