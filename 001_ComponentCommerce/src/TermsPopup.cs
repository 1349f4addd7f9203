/*
 * Shows terms pages in a popup, either as a read-only view with a continue line or as an
 * accept/reject flow with callbacks. Each showing resets paging and the agreement toggle, and
 * loads terms through the session if none are held yet; a failed load counts as a rejection.
 * Accepting walks page by page to the last, where the toggle appears and must be ticked to finish.
 * Page text is split into paragraph labels cloned from a hidden prototype and destroyed when the
 * popup hides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Component_Commerce
{
    public class TermsPopup : Popup
    {
        [SerializeField]
        private GameObject acceptRejectLine;
        [SerializeField]
        private Button buttonAccept;
        [SerializeField]
        private Text contentLabelPrototype;
        [SerializeField]
        private GameObject continueLine;
        [SerializeField]
        private GameObject gameObjectAgreeToTerms;
        [SerializeField]
        private ScrollRect scroller;
        [SerializeField]
        private Terms terms;
        [SerializeField]
        private Toggle toggleAgreeToTerms;

        /// <summary>
        /// Clones made by AddContentLabel, tracked so each page change and each hide can destroy
        /// them.
        /// </summary>
        private readonly List<Text> contentLabels = new List<Text>();
        private Action<TermsPopup> onAgree;
        private Action onDisagree;
        private int currentPageIndex;

        /// <summary>
        /// Without loaded terms this behaves as a rejection. With the toggle on it finishes only on
        /// the last page; otherwise it advances one page, up to the last.
        /// </summary>
        public void ButtonAgree()
        {
            if (terms == null)
            {
                ButtonDisagree();
                return;
            }

            if (toggleAgreeToTerms.isOn)
            {
                if (currentPageIndex == terms.Pages.Length - 1)
                {
                    // Without an agree callback the popup hides itself; with one, the callback
                    // receives this popup and hiding is left to it.
                    if (onAgree == null) ShowOrHide(false);
                    if (onAgree != null) onAgree(this);
                }
            }
            else
            {
                // Stepping onto the last page (or accepting a single page, which is the last
                // already) disables accept and reveals the toggle, so the user must tick it before
                // ButtonAgree can finish.
                if (currentPageIndex + 1 >= terms.Pages.Length - 1)
                {
                    buttonAccept.interactable = false;
                    gameObjectAgreeToTerms.gameObject.SetActive(true);
                }

                // Example with 3 pages: from page 0 the index moves to 1; from page 1 accept
                // locks, the toggle appears and the index moves to 2; on page 2 the index stays
                // put.
                if (currentPageIndex < terms.Pages.Length - 1) currentPageIndex++;
                UpdateContent();
            }
        }

        public void ButtonDisagree()
        {
            ShowOrHide(false);

            // Re-enabled so the next showing does not start with accept locked from the last page.
            buttonAccept.interactable = true;
            if (onDisagree != null) onDisagree();
        }

        [UsedImplicitly]
        public void ButtonEmailMe()
        {
            var email = Commerce.Instance.Session.User.email;
            // Waiting stays on until the send callback runs.
            Commerce.Instance.Waiting = true;
            WebApi.TermsSend(email, success =>
            {
                Commerce.Instance.Waiting = false;
                if (success)
                    Commerce.Instance.MessageBox.Show(null, null,
                        "A copy of these terms have been sent to the email address on record:", email, null, "OK", true,
                        false, null, null, false, false);
                else
                    Commerce.Instance.ShowPopupNetworkProblem(null);
            });
        }

        public void ButtonOK()
        {
            // OK pages forward and finishes exactly as Agree does.
            ButtonAgree();
        }

        public void Hide()
        {
            ShowOrHide(false);
        }

        public override void OnDidHide()
        {
            base.OnDidHide();
            ClearContentLabel();
        }

        public void Show()
        {
            Show(false, null, null);
        }

        public void Show(Action<TermsPopup> onAgree, Action onDisagree)
        {
            Show(true, onAgree, onDisagree);
        }

        private void AddContentLabel(string paragraph)
        {
            // Clones sit beside the prototype under its parent and are activated, because Show
            // keeps the prototype itself inactive.
            var textLabel = Instantiate(contentLabelPrototype, contentLabelPrototype.transform.parent, false);
            textLabel.text = paragraph;
            textLabel.gameObject.SetActive(true);
            contentLabels.Add(textLabel);
        }

        private void ClearContentLabel()
        {
            foreach (var label in contentLabels) Destroy(label.gameObject);
            contentLabels.Clear();
        }

        private void SetContentLabel(string value)
        {
            ClearContentLabel();
            if (string.IsNullOrEmpty(value)) return;
            // Example: "First", a blank line, then "  Second " give two labels, "First" and
            // "Second"; the blank line is dropped.
            foreach (var paragraph in value.Split(new[] {'\n'}, StringSplitOptions.RemoveEmptyEntries)
                .Select(str => str.Trim()))
                AddContentLabel(paragraph);
        }

        private void Show(bool showAgree, Action<TermsPopup> onAgree, Action onDisagree)
        {
            this.onAgree = onAgree;
            this.onDisagree = onDisagree;

            contentLabelPrototype.gameObject.SetActive(false);
            gameObjectAgreeToTerms.gameObject.SetActive(false);
            // Unticked again, so pages can be turned (a ticked toggle kept from an earlier showing
            // held ButtonAgree on the first page); the button it locked is freed.
            toggleAgreeToTerms.isOn = false;
            buttonAccept.interactable = true;

            // Ticking the toggle enables accept; unticking disables it again.
            toggleAgreeToTerms.onValueChanged.AddListener(ShowAcceptButton);

            // Only one button line shows: continue for the plain Show, accept/reject when
            // callbacks are given.
            continueLine.gameObject.SetActive(!showAgree);
            acceptRejectLine.gameObject.SetActive(showAgree);

            currentPageIndex = 0;
            // The content stays empty until terms are available.
            UpdateContent();

            if (terms == null)
            {
                Commerce.Instance.Waiting = true;
                Commerce.Instance.Session.TryGetTerms(result =>
                {
                    Commerce.Instance.Waiting = false;

                    if (result != null)
                    {
                        // Kept in the field, so later showings skip the fetch.
                        terms = result;
                        currentPageIndex = 0;
                        UpdateContent();
                        scroller.verticalNormalizedPosition = 1.0f;
                    }
                    else
                    {
                        // A failed load closes the popup and runs the disagree callback before the
                        // network message appears.
                        ButtonDisagree();
                        Commerce.Instance.ShowPopupNetworkProblem(null);
                    }
                });
            }

            ShowOrHide(true);
        }

        private void ShowAcceptButton(bool termsAccepted)
        {
            buttonAccept.interactable = termsAccepted;
        }

        private void UpdateContent()
        {
            if (terms == null)
                SetContentLabel(string.Empty);
            else
                SetContentLabel(terms.Pages[currentPageIndex].Content);

            // A normalized position of 1.0 is the top of a ScrollRect, so each page starts
            // scrolled to its beginning.
            scroller.verticalNormalizedPosition = 1.0f;
        }
    }
}
