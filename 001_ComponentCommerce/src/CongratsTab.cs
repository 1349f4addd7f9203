/*
 * Login tab for the congratulations step: before it shows it focuses the continue button, and the
 * continue handler moves the login flow on to the terms step.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Component_Commerce {
	public class CongratsTab : Tab<LoginController.Tabs> {
		public override LoginController.Tabs TabId => LoginController.Tabs.Congrats;

		#region Variables

		[SerializeField]
		private Button continueButton;

		#endregion

		#region Callbacks

		[UsedImplicitly]
		public void ButtonContinue() {
			Commerce.Instance.LoginController.GotoTerms();
		}

		#endregion

		public override void OnWillShow() {
			Commerce.Instance.Focus(continueButton);
		}
	}
}
