/*
 * Home tab that lists open requests in a table and lets the user accept one. Initialize wires the
 * table to the scroll controller on the same object, so OnWillShow can clear the list, fetch
 * requests from the session and reload the scroll view. Selecting a row asks for confirmation,
 * then asks the home controller to accept the request for the signed-in user's email, and shows a
 * popup on error. The shared Waiting flag is set before each server call and cleared in its
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = System.Object;

namespace Component_Commerce {
	public class RequestsTab : HomeController.HomeTab<RequestsTab.TabSubPanelState> {
		public override string TabId => "Requests";

		#region Inner Types

		public enum TabSubPanelState {
			DEFAULT
		}

		#endregion

		#region Variables

		[SerializeField]
		private TableDataGroup tableDataGroup;
		private StudioScrollController tableScroll;

		#endregion

		#region Lifecycle

		public override void Initialize() {
			base.Initialize();

			tableScroll = GetComponent<StudioScrollController>();

			tableDataGroup.Initialize();
			tableDataGroup.Selected += OnRequestSelected;
			// The table calls this delegate when it needs the scroll list rebuilt. tableScroll
			// must be fetched above first, because the delegate reads it.
			tableDataGroup.RequestUpdateScroll = delegate { tableScroll.Load(tableDataGroup.GetViewElementsList()); };
		}

		public override void OnWillShow() {
			base.OnWillShow();

			tableScroll.ResetPosition();

			// Empties the list before the fetch, so rows from an earlier visit are not shown while
			// waiting.
			SetSource(new List<Request>());
			TryRefreshContents();
		}

		#endregion

		private void OnRequestSelected(Object obj) {
			var request = obj as Request;
			// Selected rows that are not Request objects are ignored.
			if(request == null) {
				return;
			}

			ShowConfirmationPopup(request.ContentName, delegate {
				Commerce.Instance.Waiting = true;
				Commerce.Instance.HomeController.TryAcceptRequest(Commerce.Instance.Session.User.email, request, error => {
					if(error != null) {
						Commerce.Instance.Waiting = false;
						ShowError(error);
					}
				});
			});
		}

		private void SetSource(IEnumerable<Request> requests) {
			tableDataGroup.SetSource(requests?.Cast<Object>());
			tableScroll.Load(tableDataGroup.GetViewElementsList());
		}

		private void ShowConfirmationPopup(String contentName, Action callback) {
			Commerce.Instance.MessageBox.Show("Confirm selection", contentName, StringTable.RequestAcceptMessage, null, "CONFIRM", "CANCEL", true, false, callback);
		}

		/// <summary>
		/// Network problems get their own popup. Any error not listed in the switch shows a box
		/// with an empty title and message.
		/// </summary>
		private void ShowError(HomeController.HomeErrors? error) {
			if(error == HomeController.HomeErrors.NetworkProblem) {
				Commerce.Instance.ShowPopupNetworkProblem();
				return;
			}

			var title = String.Empty;
			var message = String.Empty;

			switch(error) {
				case HomeController.HomeErrors.RequestAlreadyTaken:
					title = "Request Taken";
					message = "Sorry, but someone else already accepted this request.";
					break;
				case HomeController.HomeErrors.SongNotFound:
					title = StringTable.NotFoundContentTitle;
					message = StringTable.NotFoundContentMessage;
					break;
				case HomeController.HomeErrors.ExceedAllowedWorkAmount:
					title = "Exceed work amount";
					message = "You have reached the work limit allowed!";
					break;
			}

			Commerce.Instance.MessageBox.Show(title, null, message, null, null, "OK", true, false);
		}

		private void ShowPopupNoRequestsFound() {
			Commerce.Instance.MessageBox.Show("No requests found", null, "There are no requests available at the moment, please check again later!", null, null, "OK", true, false);
		}

		private void TryRefreshContents() {
			Commerce.Instance.Waiting = true;
			Commerce.Instance.Session.TryUpdateRequests(delegate(bool success, List<Request> listRequests) {
				Commerce.Instance.Waiting = false;

				// A successful but empty result shows the notice and still loads the empty list. A
				// failed fetch clears the table and reports a network problem.
				if(success) {
					if(listRequests.Count == 0) {
						ShowPopupNoRequestsFound();
					}

					SetSource(listRequests);
					return;
				}

				SetSource(new List<Request>());
				Commerce.Instance.ShowPopupNetworkProblem();
			});
		}
	}
}
