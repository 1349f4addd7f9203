/*
 * Asset listing help entries, each a title and a URL; HelpList builds one button per entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Component_DorderiaPlayer {
    [CreateAssetMenu]
    public class HelpData : ScriptableObject {
        [Serializable]
        public class Item {
            public string Title;
            public string Url;
        }

        public List<Item> Items = new List<Item>();
    }
}
