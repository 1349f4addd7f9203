/*
 * Cycles a label through its text followed by zero to three dots, one step every delay seconds, in
 * a coroutine started on each enable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Component_MnkPlayer
{
    public class EllipsisAnimator : MonoBehaviour
    {
        public string Text
        {
            set
            {
                // Example: "Loading" gives "Loading", "Loading.", "Loading.." and "Loading...",
                // and the three-dot form is shown first.
                values = new[] {value, $"{value}.", $"{value}..", $"{value}..."};
                index = values.Length - 1;
                label.text = values[index];
            }
        }

        [SerializeField] private float delay = 0.25f;
        [SerializeField] private Text label;
        private int index;
        private string[] values = {string.Empty, ".", "..", "..."};

        private IEnumerator Animation()
        {
            index = values.Length - 1;

            while (true)
            {
                label.text = values[index];
                index = (index + 1) % values.Length;
                yield return new WaitForSeconds(delay);
            }
        }

        private void OnEnable()
        {
            StartCoroutine(Animation());
        }
    }
}
