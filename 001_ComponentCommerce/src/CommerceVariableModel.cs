/*
 * One configured variable; CommerceUtility finds it by VariableKey and reads only the value field
 * that matches that key.
 */
using EditorInterface;
using System;
using UnityEngine;

namespace Component_Commerce
{
    [Serializable]
    public class CommerceVariableModel
    {
        public string VariableTitle;
        public int Id;
        public string VariableStringValue;
        public Color VariableColorValue;
        public Texture2D VariableTexture2DValue;
        public string VariableDescription;
        public bool IsMainVariable;
        public bool IsColorVariable;
        public CommerceVariableType VariableType;
        public CommerceVariableKey VariableKey;
        public RuntimeAnimatorController VariableAnimatorValue;

        /// <summary>
        /// The defaults keep an unset entry usable: an empty string, white, and no texture or
        /// animator.
        /// </summary>
        public CommerceVariableModel()
        {
            VariableStringValue = string.Empty;
            VariableColorValue = Color.white;
            VariableTexture2DValue = null;
            VariableAnimatorValue = null;

        }
    }

}
