/*
 * Marks a scene object for CommerceUtility theming by listing which variable keys it receives and
 * whether placeholder replacements are uppercased.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Component_Commerce
{
    public class CommerceThemeGameObject : MonoBehaviour
    {
        [HideInInspector]
        public bool useCapitalLetters;
        public List<CommerceVariableKey> CommerceVariableKeys = new List<CommerceVariableKey>();
    }
}
