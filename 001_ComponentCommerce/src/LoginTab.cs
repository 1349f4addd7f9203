/*
 * Turns the login screen's three buttons into calls on the shared LoginController. Commerce's
 * waiting flag stays raised until each reply arrives, and any returned error becomes a field
 * warning or a popup. Each action clears old warnings first, and OnWillShow resets the form from
 * the saved preferences whenever the tab is about to show.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Component_Commerce {
	/// <summary>
	/// First step of the login flow: the producer logs in with e-mail and password (remembered when
	/// asked), asks for a password reset, or starts a registration with the e-mail typed.
	/// </summary>
	public class LoginTab : Tab<LoginController.Tabs> {
		public override LoginController.Tabs TabId => LoginController.Tabs.Login;

		#region Variables

		[SerializeField]
		private InputFieldWithError emailInputField;
		[SerializeField]
		private InputFieldWithError passwordInputField;
		[SerializeField]
		private Toggle rememberLoginToggle;

		#endregion

		#region Callbacks

		[UsedImplicitly]
		public void ButtonLogin() {
			ClearErrors();
			// The typed values are read before the call, so the same pair is saved when the login
			// succeeds.
			var email = emailInputField.Text;
			var password = passwordInputField.Text;

			Commerce.Instance.Waiting = true;
			// The callback gives null on success and an error otherwise.
			Commerce.Instance.LoginController.TryLogin(email, password, error => {
				Commerce.Instance.Waiting = false;
				if(error == null) {
					// Preferences change only after a successful login, so a failed attempt leaves
					// the remembered values as they were.
					Commerce.Instance.LoginController.ChangePreferencesRememberLogin(rememberLoginToggle.isOn, email, password);
					return;
				}

				ShowError(error.Value);
			});
		}

		/// <summary>
		/// Asks first; the reset mail goes to the e-mail typed in the field.
		/// </summary>
		[UsedImplicitly]
		public void ButtonForgotPassword() {
			ClearErrors();
			// Read when the button is pressed, so the reset mail goes to this value even if the
			// field changes while the question is shown.
			var email = emailInputField.Text;
			Commerce.Instance.MessageBox.Show(StringTable.ResetPasswordTitle, null, StringTable.ResetPasswordContent, null,
				StringTable.WordYes, StringTable.WordNo, true, false, () => {
					// The request starts only from the dialog's action, and a successful reset
					// shows nothing more from this tab.
					Commerce.Instance.Waiting = true;
					Commerce.Instance.LoginController.TryForgotPassword(email, error => {
						Commerce.Instance.Waiting = false;
						if(error != null) {
							ShowError(error.Value);
						}
					});
				});
		}

		[UsedImplicitly]
		public void ButtonRegister() {
			ClearErrors();
			Commerce.Instance.Waiting = true;
			Commerce.Instance.LoginController.TryRegistrationStart(emailInputField.Text, error => {
				Commerce.Instance.Waiting = false;
				if(error != null) {
					ShowError(error.Value);
				}
			});
		}

		#endregion

		private void ClearErrors() {
			emailInputField.ShowWarning = false;
			passwordInputField.ShowWarning = false;
		}

		/// <summary>
		/// Errors about a field go under that field. Account, network and unknown errors open a
		/// popup instead, and any unlisted error is treated as unknown.
		/// </summary>
		private void ShowError(LoginController.Errors error) {
			switch(error) {
				case LoginController.Errors.EmptyEmail:
					emailInputField.ShowWebError(StringTable.EmailAddressRequiredError);
					break;
				case LoginController.Errors.InvalidEmail:
					emailInputField.ShowWebError(StringTable.InvalidEmailAddressError);
					break;
				case LoginController.Errors.AlreadyRegistered:
					emailInputField.ShowWebError(StringTable.EmailAddressAlreadyRegisteredError);
					break;
				case LoginController.Errors.EmptyPassword:
					passwordInputField.ShowWebError(StringTable.PasswordRequiredError);
					break;
				case LoginController.Errors.AuthenticationFailed:
					passwordInputField.ShowWebError(StringTable.YourUsernameOrPasswordIsIncorrectError);
					break;
				case LoginController.Errors.DeletedProducer:
					Commerce.Instance.MessageBox.Show(StringTable.ProducerDeletedTitle, null, StringTable.ProducerDeletedMessage, null, null, StringTable.WordOk, true, false);
					break;
				case LoginController.Errors.NetworkProblem:
					Commerce.Instance.ShowPopupNetworkProblem();
					break;
				default:
					Commerce.Instance.MessageBox.Show(StringTable.UnknownError, null, null, null, null, StringTable.WordOk, true, false);
					break;
			}
		}

		#region Lifecycle

		/// <summary>
		/// A remembered login fills both fields; focus goes to the e-mail.
		/// </summary>
		public override void OnWillShow() {
			ClearErrors();
			rememberLoginToggle.isOn = UserPreferences.RememberLogin;
			// Without a remembered login both fields start empty, so nothing from a previous
			// attempt stays.
			emailInputField.Text = UserPreferences.RememberLogin ? UserPreferences.Email : string.Empty;
			passwordInputField.Text = UserPreferences.RememberLogin ? UserPreferences.Password : string.Empty;
			Commerce.Instance.Focus(emailInputField.InputField);
		}

		#endregion
	}
}
