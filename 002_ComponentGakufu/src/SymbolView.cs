/*
 * Wraps a single named symbol sprite. Only "Arrow up" and "Arrow down" are mapped; any other name
 * passes a null sprite to the base.
 */
using Component_Vector;
using UnityEngine;

namespace Component_Gakufu {
    public class SymbolView : VectorSprite {
        public SymbolView(MusicFont musicFont, string symbolName, float scale = 1f)
            : base(GetSprite(musicFont, symbolName), Vector2.zero, scale) { }

        /// <summary>
        /// Static because it runs inside the base constructor call, before the instance exists.
        /// </summary>
        static Sprite GetSprite(MusicFont musicFont, string symbolName) {
            switch (symbolName) {
                case "Arrow up": {
                    return musicFont.Symbols.ArrowUpSprite;
                }
                case "Arrow down": {
                    return musicFont.Symbols.ArrowDownSprite;
                }
            }

            return null;
        }
    }
}
