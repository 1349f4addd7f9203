/*
 * Base for screens that can be shown and hidden, tracking visibility in isVisible so that repeated
 * calls do not toggle the GameObject again.
 */
using UnityEngine;

namespace Component_Commerce
{
    public abstract class Panel : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// Starts false, so the first ShowOrHide(true) activates the GameObject.
        /// </summary>
        protected bool isVisible;

        #endregion

        #region Methods

        /// <summary>
        /// This method is called after hidden a panel.
        /// This action will be performed before call OnWillShow method
        /// on the next panel.
        /// </summary>
        public virtual void OnDidHide()
        {
        }

        /// <summary>
        /// This method is called when we want to show a panel. Although the object active state is active, it can form with several children different behaviors to each.
        /// This is maintained by the variable 'isVisible' so that we avoid effects of cascade when the state is already displayed.
        /// </summary>
        public virtual void OnWillShow()
        {
        }

        /// <summary>
        /// This method performs the function of showing or hiding a panel.
        /// </summary>
        /// <param name="value">True to show. False to hide.</param>
        public void ShowOrHide(bool value)
        {
            // Showing an already visible panel only re-runs OnWillShow, letting it refresh, while
            // a hidden one is activated first so that OnWillShow runs on an active object. Hiding
            // does nothing unless isVisible is set, so a panel activated some other way stays
            // active.
            if (value)
            {
                if (isVisible)
                {
                    OnWillShow();
                }
                else
                {
                    isVisible = true;
                    gameObject.SetActive(true);
                    OnWillShow();
                }
            }
            else
            {
                if (isVisible)
                {
                    isVisible = false;
                    gameObject.SetActive(false);
                    OnDidHide();
                }
            }
        }

        #endregion
    }
}
