/*
 * Builds one button per entry of a HelpData asset by cloning a template button under the same
 * parent, labelling it with the title and opening the URL on click. The template itself stays
 * hidden.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Component_DorderiaPlayer {
    public class HelpList : MonoBehaviour {
        [SerializeField]
        private HelpData playbackHelp;

        [SerializeField]
        private GameObject prototypeButton;

        private void CreateButton(HelpData.Item item) {
            var go = Instantiate(prototypeButton, prototypeButton.transform.parent, false);

            var text = go.GetComponentInChildren<Text>(true);
            text.text = item.Title;

            var button = go.GetComponentInChildren<Button>(true);
            // The lambda captures the item passed to this call, so each button opens its own URL.
            button.onClick.AddListener(() => Application.OpenURL(item.Url));

            go.SetActive(true);
        }

        private void Start() {
            // Hide prototype button
            prototypeButton.gameObject.SetActive(false);

            foreach (var item in playbackHelp.Items) {
                CreateButton(item);
            }
        }
    }
}
