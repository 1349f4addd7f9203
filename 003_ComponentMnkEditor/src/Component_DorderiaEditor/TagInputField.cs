/*
 * Collects free-text tags typed into an InputField and shows each one as a widget cloned from a
 * hidden prototype, with a button on each widget that removes its tag. A tag is added when editing
 * ends, and typing a comma deselects the field so a tag can be entered with a trailing comma.
 * Every change to the tags list rebuilds all widgets and raises Changed.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Component_DorderiaEditor
{
    public class TagInputField : MonoBehaviour
    {
        public IEnumerable<string> Tags
        {
            get => tags;
            // Replaces the whole list. Null clears it, and unlike AddTag, duplicates in the value
            // are kept.
            set
            {
                tags.Clear();

                if (value != null)
                {
                    tags.AddRange(value);
                }

                RebuildTagWidgets();
                Changed?.Invoke();
            }
        }

        [SerializeField]
        private InputField inputField;

        [SerializeField]
        private GameObject tagPrototype;

        private readonly List<string> tags = new List<string>();

        private readonly List<GameObject> tagWidgets = new List<GameObject>();

        public event Action Changed;

        [UsedImplicitly]
        public void OnInputFieldEndEdit(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // Spaces, tabs and commas are stripped from both ends, so "rock," becomes "rock" and
            // "," becomes empty and is ignored by AddTag. The field is then cleared and refocused
            // so the next tag can be typed straight away.
            AddTag(text.Trim(' ', '\t', ','));
            inputField.text = string.Empty;
            inputField.Select();
            inputField.ActivateInputField();
        }

        [UsedImplicitly]
        public void OnInputFieldValueChanged(string text)
        {
            if (text.Length > 0 && text[text.Length - 1] == ',')
            {
                // A trailing comma deselects the field, which ends the edit and leads to the tag
                // being added through the end-edit handler.
                inputField.OnDeselect(new BaseEventData(EventSystem.current));
            }
        }

        private void AddTag(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // The duplicate check is exact and case-sensitive.
            if (tags.Contains(text))
            {
                return;
            }

            tags.Add(text);
            RebuildTagWidgets();
            Changed?.Invoke();
        }

        [UsedImplicitly]
        private void Awake()
        {
            tagPrototype.SetActive(false);
        }

        private void RebuildTagWidgets()
        {
            foreach (var widget in tagWidgets)
            {
                Destroy(widget);
            }

            tagWidgets.Clear();

            for (var i = 0; i < tags.Count; i++)
            {
                // Each button stores its tag's index. The indices stay valid because every change
                // rebuilds all widgets.
                var index = i;
                var widget = Instantiate(tagPrototype, tagPrototype.transform.parent, false);
                widget.SetActive(true);
                widget.GetComponentInChildren<Text>().text = tags[i];

                widget.GetComponentInChildren<Button>().onClick.AddListener
                (
                    () =>
                    {
                        RemoveTag(index);
                    }
                );

                tagWidgets.Add(widget);
            }
        }

        private void RemoveTag(int index)
        {
            tags.RemoveAt(index);
            RebuildTagWidgets();
            Changed?.Invoke();
        }
    }
}
