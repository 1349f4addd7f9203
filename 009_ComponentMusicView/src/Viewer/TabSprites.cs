/*
 * Tablature sprites; MusicViewMeasureTab picks Numbers by fret modulo length and Notes or Rests by
 * duration index.
 */
using UnityEngine;

namespace Component_MusicView.Viewer
{
    public class TabSprites : MonoBehaviour
    {
        public Sprite Blank;
        public Sprite Dot;
        public Sprite[] Notes;
        public Sprite[] Numbers;
        public Sprite[] Rests;
        public Sprite Triplet;
    }
}
