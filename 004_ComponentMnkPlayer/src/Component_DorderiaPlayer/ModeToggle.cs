/*
 * Keeps a row of toggle buttons in sync with one selected index and reports presses through
 * Pressed.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Component_MnkPlayer;

namespace Component_DorderiaPlayer
{
    public class ModeToggle : MonoBehaviour
    {
        [SerializeField]
        private ToggleButton[] buttons;

        /// <summary>
        /// -1 leaves every button off, and so does any other index outside the array.
        /// </summary>
        private int index = -1;

        public event Action<int> Pressed;

        public int Index
        {
            get => index;

            set
            {
                index = value;
                RefreshButtons();
            }
        }

        [UsedImplicitly]
        public void ButtonPressed(int value)
        {
            // Setting Index refreshes the buttons. Only a press raises Pressed; a direct set of
            // Index does not.
            Index = value;
            Pressed?.Invoke(value);
        }

        private void RefreshButtons()
        {
            for(int i = 0; i < buttons.Length; i++)
            {
                buttons[i].SetToggle(index == i);
            }
        }
    }
}
