/*
 * Keeps a list of strumming entries that Clear empties. Add accepts a notehead with its strumming
 * bow placement, and Render accepts a music font.
 */
using System.Collections.Generic;
using Component_MusicXml;
using UnityEngine;

namespace Component_Gakufu
{
    public class StrummingRenderer
    {
        private readonly List<StrummingData> strummingList = new List<StrummingData>();
        
        public void Add(NoteheadView noteheadView, EmptyPlacement strummingBow)
        {
            
        }

        public void Clear()
        {
            strummingList.Clear();
        }

        public void Render(MusicFont musicFont)
        {
            
        }
    }

    internal class StrummingData
    {
       
    }
}
