/*
 * Modal progress dialog with a bar and a percentage label. Main-thread code calls SetProgress to
 * draw at once. A worker thread calls SetProgressFromAnotherThread, which only stores the value,
 * and Update draws it on the main thread, where Unity UI objects are used.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Component_MnkPlayer
{
    public class ProgressDialog : MonoBehaviour
    {
        [SerializeField] private Text bodyLabel;
        private bool isDirty;
        private float nextValue;
        [SerializeField] private Image progressBar;
        [SerializeField] private Text progressLabel;
        [SerializeField] private Text titleLabel;

        /// <summary>
        /// Escape is reported as handled but the dialog stays open; it closes only through Hide.
        /// </summary>
        public bool Escape()
        {
            return true;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void SetProgress(float t)
        {
            // Clearing the flag discards any value a worker stored that Update has not drawn yet.
            isDirty = false;
            nextValue = Mathf.Clamp01(t);
            progressBar.fillAmount = nextValue;
            // Example: 0.456 fills the bar to 0.456 and sets the label to "46%".
            progressLabel.text = $"{Mathf.RoundToInt(t * 100f)}%";
        }

        public void SetProgressFromAnotherThread(float t)
        {
            nextValue = Mathf.Clamp01(t);
            isDirty = true;
        }

        public void Show(string body)
        {
            Show(null, body);
        }

        public void Show(string title, string body)
        {
            // Each Show starts the bar at 0%.
            SetProgress(0f);

            if (!string.IsNullOrEmpty(title))
            {
                titleLabel.text = title;
                titleLabel.gameObject.SetActive(true);
            }
            else
            {
                titleLabel.gameObject.SetActive(false);
            }

            if (!string.IsNullOrEmpty(body))
            {
                bodyLabel.text = body;
                bodyLabel.gameObject.SetActive(true);
            }
            else
            {
                bodyLabel.gameObject.SetActive(false);
            }

            gameObject.SetActive(true);
        }

        [UsedImplicitly]
        private void Update()
        {
            if (!isDirty)
            {
                return;
            }

            float v = nextValue;
            isDirty = false;
            progressBar.fillAmount = v;
            progressLabel.text = $"{Mathf.RoundToInt(v * 100f)}%";
        }
    }
}
