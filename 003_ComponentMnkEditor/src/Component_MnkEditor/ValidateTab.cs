/*
 * Each time the tab is shown, it reruns song package validation, lists every result, and shows a
 * congratulations object only when the run reports the song valid.
 */
using Mnk.SongPackage;
using UnityEngine;
using UnityEngine.UI;

namespace Component_MnkEditor {
    public class ValidateTab : TabPage {
        [SerializeField] private GameObject congratsMessage = null;
        [SerializeField] private ScrollRect scroller = null;
        [SerializeField] private ValidateList validateList = null;

        private bool isSongValid = true;

        public override void Initialize(SongPackageEditor songPackageEditor) {
            base.Initialize(songPackageEditor);
            validateList.Intialize();
        }

        public override void Show() {
            base.Show();

            // Clearing first keeps results from an earlier Show from piling up.
            validateList.Clear();
            foreach (var result in SongPackageValidator.Validate(SongPackage, SongPackageEditor.ValidatorConfig, out isSongValid)) {
                validateList.Add(result.Level, result.Title, result.Content);
            }
            congratsMessage.SetActive(isSongValid);
            // A vertical normalized position of 1 is the top, so the list opens at its first
            // result.
            scroller.verticalNormalizedPosition = 1f;
        }
    }
}
