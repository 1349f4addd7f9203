/*
 * Button that shows its On or Off object by state; SetToggle updates both objects, while setting
 * Toggled directly changes neither.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Component_MnkPlayer
{
    public class ToggleButton : Button
    {
        public GameObject Off;
        public GameObject On;
        public int Tag { get; set; }
        public bool Toggled = true;

        public void SetToggle(bool value)
        {
            Toggled = value;
            On.SetActive(value);
            Off.SetActive(!value);
        }
    }
}
