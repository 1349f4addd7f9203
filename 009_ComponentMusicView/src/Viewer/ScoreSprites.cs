/*
 * Holds sprites assigned in the Unity inspector for drawing score notation, including accidentals,
 * clefs, flags, note heads and rests.
 */
using UnityEngine;

namespace Component_MusicView.Viewer
{
    public class ScoreSprites : MonoBehaviour
    {
        public Sprite[] Accidentals;
        public Sprite Blank;
        public Sprite[] Clefs;
        public Sprite Dot;
        public Sprite[] Flags;
        public Sprite Line;
        public Sprite LineSmall;
        public Sprite[] NoteHeads;
        public Sprite Octave;
        public Sprite[] Rests;
        public Sprite Triplet;
    }
}
