using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Component_Commerce {
	/// <summary>
	/// Login step for producers whose account is not approved yet: "Pending" after a login attempt,
	/// "Thanks" right after a registration was sent.
	/// </summary>
	public class PendingTab : Tab<LoginController.Tabs> {
		public enum Modes {
			Pending,
			Thanks
		}

		public override LoginController.Tabs TabId => LoginController.Tabs.Pending;

		#region Variables

		[SerializeField]
		private GameObject pendingGroup;

		[SerializeField]
		private GameObject thanksGroup;

		[SerializeField]
		private Button okButton;

		#endregion

		public Modes Mode {
			set {
				pendingGroup.SetActive(value == Modes.Pending);
				thanksGroup.SetActive(value == Modes.Thanks);
			}
		}

		#region Callbacks

		[UsedImplicitly]
		public void ButtonOK() {
			Commerce.Instance.LoginController.GotoLogin();
		}

		#endregion

		public override void OnWillShow() {
			Commerce.Instance.Focus(okButton);
		}
	}
}
