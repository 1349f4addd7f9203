using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Component_Commerce.Backstage
{
    /// <summary>
    /// The teacher's producer details shown with the classes (background and external link),
    /// edited beside the class editor and saved to the producer's profile on the server.
    /// </summary>
    public class ProducerEditor : MonoBehaviour
    {
        [SerializeField] private InputField backgroundInputField;
        [SerializeField] private InputField externalLinkInputField;

        public void Open()
        {
            var user = Commerce.Instance.Session.User;
            backgroundInputField.text = user.background ?? string.Empty;
            externalLinkInputField.text = user.externalLink ?? string.Empty;
            gameObject.SetActive(true);
        }

        public void HideEditor()
        {
            gameObject.SetActive(false);
        }

        [UsedImplicitly]
        public void ButtonSave()
        {
            var user = Commerce.Instance.Session.User;
            user.background = backgroundInputField.text;
            user.externalLink = externalLinkInputField.text;
            Commerce.Instance.Waiting = true;
            Commerce.Instance.Session.TryUpdateUser(success =>
            {
                Commerce.Instance.Waiting = false;
                if (!success)
                {
                    Commerce.Instance.ShowPopupNetworkProblem();
                }
            });
        }
    }
}
