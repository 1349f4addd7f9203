/*
 * A project asset holding an editable list of strings, creatable from the Assets menu.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Component_MnkEditor
{
    [CreateAssetMenu]
    public class StringListAsset : ScriptableObject
    {
        public List<string> Values = new List<string>();
    }
}
