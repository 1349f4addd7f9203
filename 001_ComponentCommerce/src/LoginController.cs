/*
 * Drives the login screen's tabs and checks login, registration and password-reset input before
 * calling the session's web requests. Login, registration-start and forgot-password check fields
 * locally and report the first problem through the callback without sending a request.
 * Registration-end instead reports all missing fields at once. Web results are then turned into
 * Errors values, with null meaning success. Success moves to another tab, or, after login or terms
 * acceptance, lets LoginOverride take over before going home.
 */
using UnityEngine;

namespace Component_Commerce
{
	public class LoginController : TabController<LoginController.Tabs>
	{
		/// <summary>
		/// Single-error results for login, forgot-password and registration-start. Callbacks
		/// receive null instead when the step succeeded.
		/// </summary>
		public enum Errors
		{
			AuthenticationFailed,
			EmptyPassword,
			MismatchPassword,
			EmptyEmail,
			EmptyProducerFirstName,
			EmptyProducerLastName,
			EmptyProducerBackground,
			EmptyProducerWork,
			InvalidEmail,
			AlreadyRegistered,
			DeletedProducer,
			NetworkProblem,
			UnknownError
		}

		/// <summary>
		/// Field errors for the registration form, which TryRegistrationEnd reports together as an
		/// array.
		/// </summary>
		public enum RegisterErrors
		{
			EmptyFirstName,
			EmptyLastName,
			EmptyPassword,
			EmptyConfirmPassword,
			EmptyEmail,
			EmptyCountry,
			EmptyAddress1,
			EmptyAddress2,
			EmptyCity,
			EmptyState,
			EmptyZipCode,
			EmptyPhoneNumber,
			EmptyPrefixPhoneNumber,
			NetworkProblem,
			EmptyPhotoUri
		}
		
		public enum Tabs
		{
			Login,
			Register,
			Congrats,
			Pending
		}
		
		/// <summary>
		/// Turning remembering off also blanks the stored email and password, so no earlier
		/// credentials stay in UserPreferences.
		/// </summary>
		public void ChangePreferencesRememberLogin(bool rememberLogin, string currentEmail, string currentPassword)
		{
			UserPreferences.RememberLogin = rememberLogin;
			UserPreferences.Email = rememberLogin ? currentEmail : string.Empty;
			UserPreferences.Password = rememberLogin ? currentPassword : string.Empty;
		}

		public void GotoCongrats()
		{
			ChangeTab(Tabs.Congrats);
		}

		public void GotoLogin()
		{
			ChangeTab(Tabs.Login);
		}

		/// <summary>
		/// Polled each frame while this component is enabled and active, so Escape opens the exit
		/// confirmation.
		/// </summary>
		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				Escape();
			}
		}

		private void Escape()
		{
			Commerce.Instance.MessageBox.Show("Exit Application", null, "Would you like to exit Calnotec Studio?",
				null, "Yes", "Cancel", true, false,
				() =>
				{
					Debug.Log("Quit application");
					Application.Quit();
				}
				, () => { }, false, false);
		}

		public void GotoPending(PendingTab.Modes mode)
		{
			GetTab<PendingTab>().Mode = mode;
			ChangeTab(Tabs.Pending);
		}

		/// <summary>
		/// The email is handed to the register tab before switching, which carries over the address
		/// checked in TryRegistrationStart.
		/// </summary>
		public void GotoRegister(string email)
		{
			GetTab<RegisterTab>().Email = email;
			ChangeTab(Tabs.Register);
		}

		public void GotoTerms()
		{
			// The first delegate runs when the user accepts the terms. GotoLogin is passed as the
			// second callback.
			Commerce.Instance.Terms.Show(delegate (TermsPopup termsPopup)
			{
				Commerce.Instance.Waiting = true;
				Commerce.Instance.Session.TryMarkTermsRead(Commerce.Instance.Session.User.email, delegate (bool success)
				{
					Commerce.Instance.Waiting = false;
					if (success)
					{
						// On failure the popup stays shown and the network-problem message appears
						// instead.
						termsPopup.Hide();

						// A registered LoginOverride handler replaces the move to home.
						if (LoginOverride.Execute())
							return;

						Commerce.Instance.GotoHome();
					}
					else
					{
						Commerce.Instance.ShowPopupNetworkProblem();
					}
				});
			}, GotoLogin);
		}

		public void ShowOrHide(bool value)
		{
			gameObject.SetActive(value);
		}

		public void TryForgotPassword(string email, System.Action<Errors?> callback)
		{
			if (string.IsNullOrEmpty(email))
			{
				callback(Errors.EmptyEmail);
				return;
			}

			if (!EmailHelper.IsValidEmail(email))
			{
				callback(Errors.InvalidEmail);
				return;
			}

			Commerce.Instance.Session.TrySendPasswordResetEmail(email, delegate (WebResults.UserPasswordForgot result)
			{
				Commerce.Instance.Waiting = false;

				switch (result)
				{
					// Success reports null to the caller, then shows the reset-sent message with
					// the address.
					case WebResults.UserPasswordForgot.Success:
						callback(null);
						ShowPopupForgotPassword(email);
						break;
					// An unknown address is shown in a message box rather than returned through
					// the callback.
					case WebResults.UserPasswordForgot.UserNotFound:
						Commerce.Instance.MessageBox.Show("Error", null, "Could not found user with e-mail", email, "Ok", null, true, false, null, null, false, false);
						break;
					default:
						callback(Errors.NetworkProblem);
						break;
				}
			});
		}

		/// <summary>
		/// Checks run in order: empty email, malformed email, empty password. An empty email with
		/// an empty password therefore reports only EmptyEmail.
		/// </summary>
		public void TryLogin(string email, string password, System.Action<Errors?> callback)
		{
			if (string.IsNullOrEmpty(email))
			{
				callback(Errors.EmptyEmail);
				return;
			}

			if (!EmailHelper.IsValidEmail(email))
			{
				callback(Errors.InvalidEmail);
				return;
			}

			if (string.IsNullOrEmpty(password))
			{
				callback(Errors.EmptyPassword);
				return;
			}

			Commerce.Instance.Session.TryAuthenticate(email, password, delegate (WebResults.UserAuthenticate result)
			{
				switch (result)
				{
					case WebResults.UserAuthenticate.Success:
						// Authentication alone is not enough: the user's model must also load, and
						// a load failure is reported as NetworkProblem.
						Commerce.Instance.Session.TryLoad(email, delegate (bool loadSuccess)
						{
							if (loadSuccess)
							{
								callback(null);

								if (LoginOverride.Execute())
									return;

								// Notification polling starts only on the default path, not when
								// an override handled the login.
								Commerce.Instance.GotoHome();
								Commerce.Instance.HomeController.EnableNotificationUpdateCorrotine(true);
							}
							else
							{
								callback(Errors.NetworkProblem);
							}
						});
						break;
					// Unknown user and wrong password share one error, so the reply does not say
					// which one was wrong.
					case WebResults.UserAuthenticate.InvalidUser:
					case WebResults.UserAuthenticate.InvalidPassword:
						callback(Errors.AuthenticationFailed);
						break;
					// An inactive account is not an error here: the callback gets null and the
					// Pending tab opens in Pending mode.
					case WebResults.UserAuthenticate.InactiveUser:
						callback(null);
						GotoPending(PendingTab.Modes.Pending);
						break;
					case WebResults.UserAuthenticate.DeletedUser:
						callback(Errors.DeletedProducer);
						break;
					default:
						callback(Errors.NetworkProblem);
						break;
				}
			});
		}

		/// <summary>
		/// Collects every empty-field error in one pass, so a form missing first name and city
		/// reports both. Only a fully filled form is sent.
		/// </summary>
		public void TryRegistrationEnd(RegistrationData registrationData, System.Action<RegisterErrors[]> callback, System.Action<WebResults.WebResponseType[]> webCallback)
		{
			var errorsList = new System.Collections.Generic.List<RegisterErrors>();

			if (string.IsNullOrEmpty(registrationData.FirstName))
				errorsList.Add(RegisterErrors.EmptyFirstName);

			if (string.IsNullOrEmpty(registrationData.LastName))
				errorsList.Add(RegisterErrors.EmptyLastName);

			if (string.IsNullOrEmpty(registrationData.Password))
				errorsList.Add(RegisterErrors.EmptyPassword);

			if (string.IsNullOrEmpty(registrationData.RepeatPassword))
				errorsList.Add(RegisterErrors.EmptyConfirmPassword);

			if (string.IsNullOrEmpty(registrationData.Country))
				errorsList.Add(RegisterErrors.EmptyCountry);

			if (string.IsNullOrEmpty(registrationData.Address1))
				errorsList.Add(RegisterErrors.EmptyAddress1);

			if (string.IsNullOrEmpty(registrationData.City))
				errorsList.Add(RegisterErrors.EmptyCity);

			if (string.IsNullOrEmpty(registrationData.State))
				errorsList.Add(RegisterErrors.EmptyState);

			if (string.IsNullOrEmpty(registrationData.ZipCode))
				errorsList.Add(RegisterErrors.EmptyZipCode);

			if (string.IsNullOrEmpty(registrationData.PhoneNumber))
				errorsList.Add(RegisterErrors.EmptyPhoneNumber);

			if (string.IsNullOrEmpty(registrationData.PrefixPhoneNumber))
				errorsList.Add(RegisterErrors.EmptyPrefixPhoneNumber);

			if (errorsList.Count > 0)
			{
				callback(errorsList.ToArray());
				return;
			}

			// The first web response decides the outcome. USER_SAVED calls webCallback(null) and
			// opens Pending in Thanks mode, while any other first value passes the whole array
			// back.
			Commerce.Instance.Session.TryAddRegistrationRequest(registrationData, delegate (WebResults.WebResponseType[] webResponses)
			{
				if (webResponses != null)
				{
					if (webResponses[0] == WebResults.WebResponseType.USER_SAVED)
					{
						webCallback(null);
						Commerce.Instance.LoginController.GotoPending(PendingTab.Modes.Thanks);
					}
					else
					{
						webCallback(webResponses);
					}
				}
				else
				{
					// A null response array is treated as a network failure and routed through the
					// field-error callback.
					Debug.LogError("the response is unknown!");
					callback(new[] { RegisterErrors.NetworkProblem });
				}
			});
		}

		/// <summary>
		/// After the local email checks, the server's registration state picks the next tab or the
		/// Errors value.
		/// </summary>
		public void TryRegistrationStart(string email, System.Action<Errors?> callback)
		{
			if (string.IsNullOrEmpty(email))
			{
				callback(Errors.EmptyEmail);
				return;
			}

			if (!EmailHelper.IsValidEmail(email))
			{
				callback(Errors.InvalidEmail);
				return;
			}

			Commerce.Instance.Session.TryGetRegistrationState(email, delegate (WebResults.RegistrationsCheck result)
			{
				switch (result)
				{
					case WebResults.RegistrationsCheck.NotRegistered:
						callback(null);
						GotoRegister(email);
						break;
					case WebResults.RegistrationsCheck.Pending:
						callback(null);
						GotoPending(PendingTab.Modes.Pending);
						break;
					case WebResults.RegistrationsCheck.Registered:
						callback(Errors.AlreadyRegistered);
						break;
					case WebResults.RegistrationsCheck.Deleted:
						callback(Errors.DeletedProducer);
						break;
					case WebResults.RegistrationsCheck.InvalidInput:
					case WebResults.RegistrationsCheck.InvalidEmail:
						callback(Errors.InvalidEmail);
						break;
					default:
						callback(Errors.NetworkProblem);
						break;
				}
			});
		}

		private void ShowPopupForgotPassword(string email)
		{
			Commerce.Instance.MessageBox.Show(null, null, "Reset password sent to", email, null, "OK", true, false, null, null, false, false);
		}
	}
}
