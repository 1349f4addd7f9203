/*
 * Holds the signed-in user's Model plus the content and collection currently being edited, and
 * forwards each request to WebApi, mostly passing the caller's callback straight through. TryLoad
 * creates the Model and fills it from the server. The User, Payments, Sales and UserFirstName
 * accessors read that Model, so they need a loaded session. Logout drops the Model and clears
 * Commerce's cached content, while ClearSession only resets the current selection.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Component_Commerce
{
	/// <summary>
	/// Session controller.
	/// </summary>
	public class SessionController : MonoBehaviour
	{
		/// <summary>
		/// Null means no session: TryLoad replaces it and Logout clears it.
		/// </summary>
		[SerializeField] private Model model = null;

		public Content CurrentContent { get; private set; }
		public Collection CurrentCollection { get; private set; }

		/// <summary>
		/// Becomes true as soon as TryLoad creates the model, before the server has answered.
		/// </summary>
		public bool HasSession
		{
			get { return model != null; }
		}

		public IEnumerable<Payment> Payments
		{
			get { return model.Payments; }
		}

		public User User
		{
			get { return model.User; }
		}

		/// <summary>
		/// Returns the text before the first space, e.g. "Ana Maria" gives "Ana". A name with no
		/// space is returned whole.
		/// </summary>
		public string UserFirstName
		{
			get
			{
				var index = model.User.firstName.IndexOf(" ", System.StringComparison.Ordinal);

				if (index == -1)
					return model.User.firstName;

				return model.User.firstName.Substring(0, index);
			}
		}

		public IEnumerable<Sales> Sales
		{
			get { return model.Sales; }
		}

		/// <summary>
		/// Also asks Commerce to clear its cached content data.
		/// </summary>
		public void Logout()
		{
			model = null;
			Commerce.Instance.ClearCachedContentData();
		}

		public void SetCurrentContent(Content content)
		{
			this.CurrentContent = content;
		}

		public void SetCurrentCollection(Collection collection)
		{
			this.CurrentCollection = collection;
		}

		/// <summary>
		/// Clears only CurrentContent; CurrentCollection stays set.
		/// </summary>
		public void StopEditingContent()
		{
			this.CurrentContent = null;
		}

		/// <summary>
		/// The wrapper calls the callback only when one was given, so passing null is allowed.
		/// </summary>
		public void TryAcceptRequest(string email, int requestId, System.Action<WebResults.RequestsAccept, Content> callback)
		{
			WebApi.RequestsAccept(email, requestId, delegate (WebResults.RequestsAccept result, Content content)
			{
				if (callback != null)
				{
					callback(result, content);
				}
			});
		}

		public void TryAddRegistrationRequest(RegistrationData registrationData, System.Action<WebResults.WebResponseType[]> callback)
		{
			WebApi.RegistrationsAdd(registrationData, callback);
		}

		public void TryAuthenticate(string email, string password, System.Action<WebResults.UserAuthenticate> callback)
		{
			WebApi.UserAuthenticate(email, password, callback);
		}

		public void TryChangePassword(string email, string oldPassword, string newPassword, System.Action<WebResults.UserPasswordChange> callback)
		{
			WebApi.UserPasswordChange(email, oldPassword, newPassword, callback);
		}

		public void TryDeleteAccount(string id, string password, System.Action<WebResults.UserDelete> callback)
		{
			WebApi.UserDelete(id, password, callback);

		}

		public void TryCheckContentRemoval(int id, System.Action<WebResults.ContentRemoveCheck> callback)
		{
			WebApi.CheckContentRemoval(id, callback);
		}

		/// <summary>
		/// Wraps the callback so that a successful delete of the content being edited also clears
		/// CurrentContent. Lessons and other content use different delete endpoints.
		/// </summary>
		public void TryDeleteContent(Content content, System.Action<bool, WebResults.ContentRemove> callback)
		{
			var callback2 = new System.Action<bool, WebResults.ContentRemove>((success, result) =>
			{
				if (success)
				{
					// Clear current content after deletion
					if (CurrentContent != null && CurrentContent.Id == content.Id)
						CurrentContent = null;
				}

				// Invoked whether or not the delete succeeded, and the caller's callback may be
				// null.
				callback?.Invoke(success, result);
			});

			if (content.IsLesson)
				WebApi.LessonsDelete(content.Id, callback2);
			else
				WebApi.ContentsDelete(content.Id, callback2);
		}

		public void TryGetHelp(System.Action<Help> callback)
		{
			WebApi.HelpGet(callback);
		}

		/// <summary>
		/// Resets only the editing selection; the model and login stay in place.
		/// </summary>
		public void ClearSession()
		{
			CurrentContent = null;
			CurrentCollection = null;
		}

		public void TryGetRegistrationState(string email, System.Action<WebResults.RegistrationsCheck> callback)
		{
			WebApi.RegistrationsCheck(email, callback);
		}

		public void TryGetTerms(System.Action<Terms> callback)
		{
			WebApi.TermsGet(callback);
		}

		/// <summary>
		/// Any previous session is dropped first, then a fresh Model is handed to UsersGet for
		/// filling.
		/// </summary>
		public void TryLoad(string email, System.Action<bool> callback = null)
		{
			Logout();
			model = ScriptableObject.CreateInstance<Model>();

			WebApi.UsersGet(email, model, delegate (bool success)
			{
				// The token is set from the model on every reply, success or not, before a failed
				// load logs out again.
				WebAuthentication.SetPersonalToken(model.User.personalToken);

				if (!success)
				{
					// On failure the model is dropped, so HasSession turns false again.
					Logout();
				}

				if (callback != null)
				{
					callback(success);
				}
			});
		}

		public void TryUpdateUser(System.Action<bool> callback = null)
		{
			// Sends only the current user's background and external link fields.
			WebApi.SaveUser(User.background, User.externalLink, callback);
		}

		/// <summary>
		/// The wrapper calls the callback only when one was given, so omitting it is allowed.
		/// </summary>
		public void TryMarkTermsRead(string email, System.Action<bool> callback = null)
		{
			WebApi.TermsAccept(email, delegate (bool success)
			{
				if (callback != null)
				{
					callback(success);
				}
			});
		}

		public void TryReadNotifications(string id, System.Action<bool> callback = null)
		{
			WebApi.NotificationsRead(id, callback);
		}

		public void TrySendPasswordResetEmail(string email, System.Action<WebResults.UserPasswordForgot> callback)
		{
			WebApi.UserPasswordForgot(email, callback);
		}

		public void TryUploadContent(Content content, byte[] fileData, System.Action<bool> callback)
		{
			// Only the content's Id is sent along with the file bytes.
			WebApi.ContentsUpload(content.Id, fileData, callback);
		}

		public void ChangeContentStatus(Content content, ContentState state, System.Action<bool> callback)
		{
			WebApi.ChangeContentStatus(content.Id, state, callback);
		}

		/// <summary>
		/// Lessons, and users for whom IsTrustedUser() returns true, go through
		/// WebApi.TrustedSubmit. Other content goes through NotTrustedSubmit.
		/// </summary>
		public void TrySubmitContent(Content content, System.Action<bool> callback)
		{
			if(content.IsLesson || Commerce.Instance.Session.User.IsTrustedUser())
				WebApi.TrustedSubmit(content.Id, callback);
			else
				WebApi.NotTrustedSubmit(content.Id, callback);
		}
		
		public void TryUpdateNotifications(string email, NotificationParameters notificationParameters, System.Action<bool, List<NotificationData>> callback)
		{
			WebApi.NotificationsGet(email, notificationParameters, callback);
		}

		public void TryUpdateRequests(System.Action<bool, List<Request>> callback)
		{
			WebApi.RequestsGet(callback);
		}

		public void TryUpdateContents(System.Action<bool, List<Content>> callback)
		{
			WebApi.ContentsGet(callback);
		}

		public void TryGetAllCollections(System.Action<bool, List<Collection>> callback)
		{
			WebApi.AlbumGetAll(callback);
		}
		
		public void TryGetCollection(int id, System.Action<bool, Collection> callback)
		{
			WebApi.AlbumGet(id, callback);
		}
		
		public void TryCreatingCollection(System.Action<bool> callback)
		{
		}
		
		public void TryAddTrackToCollection(string idAlbum, System.Action<WebResults.TrackResult> callback)
		{
			// Parameters are a flat array of alternating names and values, here idAlbum and
			// numTracks set to 1.
			WebApi.TrackAdd(new string[] { "idAlbum", idAlbum, "numTracks", "1" }, callback);
		}
		
		public void TryUpdateTracksForCollection(string idAlbum, System.Action<bool, List<TrackData>> callback)
		{
			WebApi.TrackGetAll(idAlbum, callback);
		}
		
		public void TryDeleteTrackForCollection(string idAlbum, string idOrder, System.Action<bool> callback)
		{
			WebApi.TrackDelete(idAlbum, idOrder, callback);
		}
		
		public void TryReorderTrackForCollection(string idAlbum, string idOrderFrom, string idOrderTo, System.Action<WebResults.TrackResult> callback)
		{
			WebApi.TrackReorder(idAlbum, idOrderFrom, idOrderTo, callback);
		}
		
		public void TryUpdateTrack(string idAlbum, string idOrder, string idSong, System.Action<WebResults.TrackResult> callback)
		{
			// Same name/value layout: idAlbum, positionOrder and idSong.
			WebApi.TrackUpdate(new string[] { "idAlbum", idAlbum, "positionOrder", idOrder, "idSong", idSong }, callback);
		}

		public void TryUpdateCollection(string[] parameters, System.Action<string, WebResults.AlbumAdd> callback)
		{
			WebApi.AlbumUpdate(parameters, callback);
		}
		
		public void TryPublishCollection(string albumId, System.Action<WebResults.AlbumPublish> callback)
		{
			WebApi.AlbumPublish(albumId, callback);
		}

		public void TryAddCollection(string[] parameters, System.Action<string, WebResults.AlbumAdd> callback)
		{
			WebApi.AlbumAdd(parameters, callback);
		}
		
		public void TryDeleteCollection(string idAlbum, System.Action<bool> callback)
		{
			WebApi.AlbumDelete(idAlbum, callback);
		}

		public void TryUpdateStats(string email, System.Action<bool> callback)
		{
			// The session's model is passed along with the email.
			WebApi.StatsGet(email, model, callback);
		}

		public void TryDownloadImage(string uri, System.Action<bool, Texture2D> callback)
		{
			WebApi.DownloadImage(uri, callback);
		}
	}
}
