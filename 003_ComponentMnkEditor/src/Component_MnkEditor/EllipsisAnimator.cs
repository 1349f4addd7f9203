/*
 * Cycles a label through the configured strings in order, showing one every delay seconds, and
 * restarts from the first string each time the component is enabled.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Component_MnkEditor
{
    public class EllipsisAnimator : MonoBehaviour
    {
        [SerializeField]
        private float delay = 0.5f;
        private int index;
        [SerializeField]
        private Text label;
        [SerializeField]
        private string[] values;

        private IEnumerator Animation()
        {
            while (true)
            {
                label.text = this.values[this.index];
                // Wraps back to the first entry after the last one. With three values, the index
                // runs 0, 1, 2, 0, 1 and so on.
                this.index = (this.index + 1) % this.values.Length;

                yield return new WaitForSeconds(this.delay);
            }
        }

        private void OnEnable()
        {
            this.StopAllCoroutines();
            this.index = 0;
            this.StartCoroutine(this.Animation());
        }
    }
}
