/*
 * Unity asset holding the configured commerce variables that CommerceUtility loads from Resources
 * and reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Component_Commerce
{
    [Serializable]
    [PreferBinarySerialization]
    public class CommerceProjectData : ScriptableObject
    {
        public List<CommerceVariableModel> CurrentList = new List<CommerceVariableModel>();
    }
}
