/*
 * Base for objects stored as JSON through Unity's JsonUtility. FromJson clears the object,
 * overwrites its serialized fields from the text and then calls AfterLoad. ToJson calls BeforeSave
 * and writes indented JSON.
 */
using System;
using UnityEngine;

namespace Calrero.Data {
    public class JsonData {
        public virtual void Clear() {
        }

        public void FromJson(string json) {
            Clear();

            // Null or empty text leaves the cleared state and skips AfterLoad.
            if (string.IsNullOrEmpty(json))
                return;

            try {
                JsonUtility.FromJsonOverwrite(json, this);
            } catch (Exception ex) {
                // A parse failure clears the object again, so no partly overwritten fields
                // survive.
                Clear();
                Debug.LogError("Error loading json file: " + ex.Message);
            }

            AfterLoad();
        }

        public string ToJson() {
            BeforeSave();
            return JsonUtility.ToJson(this, true);
        }

        protected virtual void AfterLoad() {
        }

        protected virtual void BeforeSave() {
        }
    }
}
