/*
 * Runs the profile tab: password change, log out, two-step account deletion, reviewing contracts
 * and a non-production build label. The change-password button is re-evaluated on each field edit
 * and enabled only when the rules in UpdateChangePasswordButton pass. Each show clears the
 * password fields and scrolls to the top.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Component_Commerce
{
    public class ProfileTab : HomeController.HomeTab<NotificationsTab.TabSubPanelState>
    {
        public enum TabSubPanelState : int
        {
            DEFAULT = 0,
        }

        [SerializeField] private Button changePasswordButton;
        [SerializeField] private InputFieldWithError currentPasswordInputField;
        [SerializeField] private InputField newPasswordInputField1;
        [SerializeField] private InputField newPasswordInputField2;
        [SerializeField] private ScrollRect scroller;
        [SerializeField] private Text signedInLabel;
        [SerializeField] private Text environmentVersionBuildText;
        [SerializeField] private Text passwordErrorTextMinDigits;

        public override string TabId
        {
            get { return "Profile"; }
        }


        // ----==== Button Panel ====----- //

        [UsedImplicitly]
        public void ButtonChangePassword()
        {
            // The warning is cleared before each attempt and set again only for InvalidPassword.
            currentPasswordInputField.ShowWarning = false;

            Commerce.Instance.Waiting = true;
            Commerce.Instance.Session.TryChangePassword(Commerce.Instance.Session.User.email, currentPasswordInputField.Text, newPasswordInputField1.text,
                result =>
                {
                    Commerce.Instance.Waiting = false;
                    // Any result other than the three handled here closes waiting with no message.
                    if (result == WebResults.UserPasswordChange.Success)
                    {
                        ClearPasswordFields();

                        Commerce.Instance.MessageBox.Show("Password Changed", null, "Your password has been successfully changed", null, null, "OK", true, false, null, null, false, false);
                    }
                    else if (result == WebResults.UserPasswordChange.InvalidPassword)
                    {
                        currentPasswordInputField.ShowWarning = true;
                        // Focus returns to the current password field so it can be retyped.
                        Commerce.Instance.Focus(currentPasswordInputField.InputField);
                    }
                    else if (result == WebResults.UserPasswordChange.NetworkProblem)
                    {
                        Commerce.Instance.ShowPopupNetworkProblem(null);
                    }
                });
        }

        [UsedImplicitly]
        public void ButtonConnectPaypal()
        {
        }

        [UsedImplicitly]
        public void ButtonDeleteAccount()
        {
            FirstDeleteConfirmation();
        }

        [UsedImplicitly]
        public void ButtonDisconnectPaypal()
        {
        }

        [UsedImplicitly]
        public void ButtonLogOut()
        {
            Commerce.Instance.MessageBox.Show("Log Out", null, "Are you sure you want to log out?", null, "YES", "NO", true, false,
                () =>
                {
                    // Notification updates are turned off before the session is cleared and login
                    // is shown.
                    Commerce.Instance.HomeController.EnableNotificationUpdateCorrotine(false);
                    Commerce.Instance.Session.ClearSession();
                    Commerce.Instance.GotoLogin();
                }, null, false, false);
        }

        [UsedImplicitly]
        public void ButtonReviewContracts()
        {
            Commerce.Instance.ShowTermsOtherTimes();
        }

        [UsedImplicitly]
        public void InputFieldAnyPasswordChanged(string text)
        {
            UpdateChangePasswordButton();
        }

        // ----==== Specific Methods ====----- //

        public override void OnWillShow()
        {
            base.OnWillShow();

            ClearPasswordFields();

            UpdateLogoutButton();
            UpdatePaypalButton();
            UpdateChangePasswordButton();
            scroller.verticalNormalizedPosition = 1;
            passwordErrorTextMinDigits.enabled = false;

            SetBuildVersionText();
        }

        /// <summary>
        /// Static because it only touches Commerce.Instance.
        /// </summary>
        private static void ActualDelete(string password)
        {
            Commerce.Instance.Waiting = true;
            Commerce.Instance.HomeController.TryDeleteAccount(password, result =>
            {
                Commerce.Instance.Waiting = false;
                ShowAfterDeleteMessage(result);
            });
        }

        private static void ShowAfterDeleteMessage(WebResults.UserDelete result)
        {
            // Anything other than Success or InvalidPassword is treated as a network problem.
            if (result == WebResults.UserDelete.Success)
            {
                Commerce.Instance.MessageBox.Show("Account Deleted", null, "Account deleted with success", null, "OK", null, true, false, null, null, false, false);
            }
            else if (result == WebResults.UserDelete.InvalidPassword)
            {
                Commerce.Instance.MessageBox.Show("Delete Failed", null, "That was not the correct password", null, "OK", null, true, false, null, null, false, false);
            }
            else
                Commerce.Instance.ShowPopupNetworkProblem(null);
        }

        private void ClearPasswordFields()
        {
            currentPasswordInputField.Text = string.Empty;
            newPasswordInputField1.text = string.Empty;
            newPasswordInputField2.text = string.Empty;
            currentPasswordInputField.ShowWarning = false;
        }

        private void FirstDeleteConfirmation()
        {
            Commerce.Instance.MessageBox.Show("Delete Account", null, "Are you sure you want to delete your account?", null, "YES", "NO", true, false, SecondDeleteConfirmation, null, false, false);
        }

        private void SecondDeleteConfirmation()
        {
            // When DELETE is pressed, the password is read from the message box's InputFieldText.
            Commerce.Instance.MessageBox.Show("Delete Account", null, "Enter your password below to confirm the deletion.", null, "DELETE", "CANCEL", true, true,
                                              () =>
                                              {
                                                  string text = Commerce.Instance.MessageBox.InputFieldText;
                                                  // An empty entry gets the same wrong-password
                                                  // message without sending a request.
                                                  if (!string.IsNullOrEmpty(text))
                                                  {
                                                      ActualDelete(text);
                                                  }
                                                  else
                                                  {
                                                      Commerce.Instance.MessageBox.Show("Delete Failed", null, "That was not the correct password", null, "OK", null, true, false, null, null, false, false);
                                                  }
                                              }, null, false, false);
        }

        private void UpdateChangePasswordButton()
        {
            bool good = true;

            int count1 = newPasswordInputField1.text.Length;
            int count2 = newPasswordInputField2.text.Length;
            // The length error may show once either new field has more than one character.
            bool showError = count1 > 1 || count2 > 1;
            // Despite its name, this only means both new fields have at least 6 characters;
            // equality is checked below. For example "abc" and "abcdefg" give counts 3 and 7, so
            // showError is true, this is false, the minimum-length error shows and the button
            // stays disabled.
            bool isSamePassword = count1 >= 6 && count2 >= 6;

            // The button is enabled only when the current password is filled, both new fields are
            // filled and equal, and both are at least 6 characters.
            if (string.IsNullOrEmpty(currentPasswordInputField.Text))
            {
                good = false;
            }
            else if (string.IsNullOrEmpty(newPasswordInputField1.text))
            {
                good = false;
            }
            else if (string.IsNullOrEmpty(newPasswordInputField2.text))
            {
                good = false;
            }
            else if (newPasswordInputField1.text != newPasswordInputField2.text)
            {
                good = false;
            }
            else if (!isSamePassword)
            {
                good = false;
            }

            // The length error depends only on length, not on whether the fields match.
            passwordErrorTextMinDigits.enabled = showError && !isSamePassword;

            changePasswordButton.interactable = good;
        }

        private void UpdateLogoutButton()
        {
            string email = Commerce.Instance.Session.User.email;
            // Shows the session user's email.
            signedInLabel.text = "Signed in as: " + email;
        }

        private void UpdatePaypalButton()
        {
        }

        private void SetBuildVersionText()
        {
            // Production builds hide the label; other environments show "<environment> - Version
            // <Application.version>".
            if (EnvironmentVariables.currentEnvironment == EnvironmentType.Production)
            {
                environmentVersionBuildText.enabled = false;
            }
            else
            {
                environmentVersionBuildText.text = EnvironmentVariables.currentEnvironment.ToString() + " - Version " + Application.version;
            }
        }
    }
}
