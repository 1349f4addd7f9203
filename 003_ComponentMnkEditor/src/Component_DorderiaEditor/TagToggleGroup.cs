/*
 * Shows a fixed set of tag options as buttons cloned from a hidden prototype, where clicking a
 * button toggles that tag on or off and selected options are drawn at full opacity. SetOptions
 * builds the widgets, and the Tags setter keeps only known options. Every change updates the
 * widget opacity and raises Changed.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Component_DorderiaEditor
{
    public class TagToggleGroup : MonoBehaviour
    {
        public IEnumerable<string> Tags
        {
            get => tags;
            set
            {
                tags.Clear();

                if (value != null)
                {
                    foreach (var tag in value)
                    {
                        // Unknown tags and repeats are dropped. If options are set after the tags,
                        // tags that were dropped stay lost.
                        if (options.Contains(tag) && !tags.Contains(tag))
                        {
                            tags.Add(tag);
                        }
                    }
                }

                UpdateWidgets();
                Changed?.Invoke();
            }
        }

        [SerializeField]
        private GameObject tagPrototype;

        private readonly List<string> options = new List<string>();

        private readonly List<string> tags = new List<string>();

        private readonly List<GameObject> widgets = new List<GameObject>();

        public event Action Changed;

        public void SetOptions(IEnumerable<string> options)
        {
            this.options.Clear();
            // Selected tags are kept even if they are missing from the new options.
            this.options.AddRange(options);
            CreateWidgets();
        }

        [UsedImplicitly]
        private void Awake()
        {
            tagPrototype.SetActive(false);
        }

        private void CreateWidgets()
        {
            DestroyWidgets();

            foreach (var option in options)
            {
                var widget = Instantiate(tagPrototype, tagPrototype.transform.parent, false);
                // The widget name holds the option text, and UpdateWidgets reads it back to find
                // the widget's tag.
                widget.name = option;
                widget.SetActive(true);
                widget.GetComponentInChildren<Text>(true).text = option;
                var copy = option;

                widget.GetComponentInChildren<Button>(true).onClick.AddListener
                (
                    () =>
                    {
                        ToggleTag(copy);
                    }
                );

                widgets.Add(widget);
            }

            UpdateWidgets();
        }

        private void DestroyWidgets()
        {
            foreach (var widget in widgets)
            {
                Destroy(widget);
            }

            widgets.Clear();
        }

        private void ToggleTag(string text)
        {
            if (tags.Contains(text))
            {
                tags.Remove(text);
            }
            else
            {
                tags.Add(text);
            }

            UpdateWidgets();
            Changed?.Invoke();
        }

        private void UpdateWidgets()
        {
            foreach (var widget in widgets)
            {
                var tag = widget.name;
                var hasTag = tags.Contains(tag);
                // Selected tags are drawn at alpha 1 and unselected ones at 0.25.
                widget.GetComponentInChildren<CanvasGroup>(true).alpha = hasTag ? 1f : 0.25f;
            }
        }
    }
}
