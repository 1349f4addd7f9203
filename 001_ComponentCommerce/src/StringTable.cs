/*
 * Holds the user-facing texts as constants, plus static fields whose wording is built from
 * CommerceUtility values for names such as the content, collection and profession. It also has two
 * helpers, a format selector for the edit warning and an extension that capitalises the first
 * character. The static fields are computed once, when the type is initialised, so later changes
 * to those values do not show up in them.
 */
using System.Linq;
using JetBrains.Annotations;

namespace Component_Commerce
{
	public static class StringTable
	{
		#region Strings

		/// <summary>
		/// Constants are copied into the calling code when it is compiled. Reading them does not
		/// trigger the static initialisers below, but reading any static string field does.
		/// </summary>
		[UsedImplicitly]
		public const string ImportLessonTitle = "Import Lesson";
		[UsedImplicitly]
		public const string ImportButtonFile = "Import";

		/// <summary>
		/// DeleteAccountFirstConfirmTitle and DeleteAccountSecondConfirmTitle both hold the same
		/// text, so a dialog can change one without affecting the other.
		/// </summary>
		[UsedImplicitly] public const string DeleteAccountFailedContent = "That was not the correct password";
		[UsedImplicitly] public const string DeleteAccountFailedTitle = "Delete Failed";
		[UsedImplicitly] public const string DeleteAccountFirstConfirmContent = "Are you sure you want to delete your account?";

		[UsedImplicitly] public const string DeleteAccountFirstConfirmTitle = "Delete Account";
		[UsedImplicitly] public const string DeleteAccountSecondConfirmContent = "Enter your password below to confirm the deletion.";
		[UsedImplicitly] public const string DeleteAccountSecondConfirmTitle = "Delete Account";
		[UsedImplicitly] public const string DeleteAccountSuccessContent = "Account deleted with success";
		[UsedImplicitly] public const string DeleteAccountSuccessTitle = "Account Deleted";
		[UsedImplicitly] public const string EmailAddressAlreadyRegisteredError = "Email address already registered";
		[UsedImplicitly] public const string EmailAddressRequiredError = "Email address required";
		/// <summary>
		/// This text is for an empty profile name, in place of a blank.
		/// </summary>
		[UsedImplicitly] public const string EmptyProfileName = "N/A";
		[UsedImplicitly] public const string InvalidEmailAddressError = "Invalid email address";
		[UsedImplicitly] public const string LogoutMessage = "Are you sure you want to log out?";
		[UsedImplicitly] public const string LogoutTitle = "Log Out";
		[UsedImplicitly] public const string NetWorkProblemMessage = "There was an error with the network. Please try again";
		[UsedImplicitly] public const string NetworkProblemTitle = "Network Error";
		[UsedImplicitly] public const string NoRequestsFoundMessage = "There are no requests available at the moment, please check again later!";
		[UsedImplicitly] public const string NoRequestsFoundTitle = "No requests found";
		[UsedImplicitly] public const string PasswordChangedContent = "Your password has been successfully changed";
		[UsedImplicitly] public const string PasswordChangedTitle = "Password Changed";
		[UsedImplicitly] public const string PasswordRequiredError = "Password required";
		[UsedImplicitly] public const string PhraseThisMonth = "this month";
		[UsedImplicitly] public const string ProducerDeletedMessage = "This account has been deleted by the owner. Contact us if you'd like it reopened.";

		/// <summary>
		/// The value for SELLER_PROFESSION must be a string or null, or the cast fails during type
		/// initialisation. A value of "abc" gives "Deleted Abc". A null value gives "Deleted "
		/// through FirstCharToUpper.
		/// </summary>
		[UsedImplicitly] public static string ProducerDeletedTitle = "Deleted " + ((string)CommerceUtility.Intance.GetValueForKey(CommerceVariableKey.SELLER_PROFESSION)).FirstCharToUpper();
		[UsedImplicitly] public const string RequestAcceptTitle = "Confirm selection";

		/// <summary>
		/// The values are joined without a cast, so any object type works through its ToString, and
		/// a null adds nothing. Unlike the titles, these words keep their original case.
		/// </summary>
		[UsedImplicitly] public static string RequestAcceptMessage = "By pressing confirm, this "+CommerceUtility.Intance.GetValueForKey(CommerceVariableKey.SINGULAR_CONTENT_NAME)+
                                                        " will be checked out for you. No other " + CommerceUtility.Intance.GetValueForKey(CommerceVariableKey.PROFESSION)
                                                        + " will be able to take on this request while you're working on it, so be sure to take it seriously, or delete it if you change your mind.";
   
		[UsedImplicitly] public const string RequestTakenErrorMessage = "Sorry, but someone else already accepted this request.";
		[UsedImplicitly] public const string RequestTakenErrorTitle = "Request Taken";
		[UsedImplicitly] public const string ResetPasswordContent = "We will send you an e-mail with a link that will reset your password. Is that what you want?";
		[UsedImplicitly] public const string ResetPasswordSentContent = "Reset password sent to";
		[UsedImplicitly] public const string ResetPasswordTitle = "Reset Password";
		/// <summary>
		/// The trailing space lets a name be appended directly.
		/// </summary>
		[UsedImplicitly] public const string SignedInPrefix = "Signed in as: ";
		/// <summary>
		/// This line uses the same key and capitalisation as NotFoundContentTitle and
		/// ContentEditTitle. A value of "abc" gives "Remove Abc".
		/// </summary>
		[UsedImplicitly] public static string ContentDeleteTitle = "Remove " + ((string)CommerceUtility.Intance.GetValueForKey(CommerceVariableKey.SINGULAR_CONTENT_NAME)).FirstCharToUpper();
		[UsedImplicitly] public const string ContentDeleteMessage = "Are you sure you want to release this back to the request pool? You will lose any work you've done on it.";

		[UsedImplicitly] public const string ContentDeleteOwnSongMessage = "Are you sure you want to delete this song? You won't be able to work on it or use it in any albums.";
		[UsedImplicitly] public const string ContenteDeleteNotPermitted = "You do not have permission to delete this song.";
		[UsedImplicitly] public const string LessonDeleteMessage = "Are you sure you want to delete this lesson? You won't be able to work on it or use it in albums and classes anymore.";
		[UsedImplicitly] public static string ContentEditTitle = "Edit " + ((string)CommerceUtility.Intance.GetValueForKey(CommerceVariableKey.SINGULAR_CONTENT_NAME)).FirstCharToUpper() ;
		/// <summary>
		/// This template takes one argument, {0}, for the content word. It is filled by
		/// GetContentActiveEditText when isTrusted is false.
		/// </summary>
		[UsedImplicitly] public static string ContentEditActiveMessageNotTrusted = "You are trying to edit a {0} that has already been published. If you submit a new version, it will need to go through the approval process again. Are you sure you want to edit?";
		[UsedImplicitly] public static string CollectionEditActiveMessage = "You are trying to edit an album that has already been published. Be careful since your changes will be promptly available to all users.";
		/// <summary>
		/// This template takes {0}, the content word, and {1}, the place it is in. It is used when
		/// isTrusted is true.
		/// </summary>
		[UsedImplicitly] public static string ContentEditActiveMessageTrusted = "You are trying to edit a {0} that has already been published. Be careful since your changes will be available to the user if it is already in {1}.";
		[UsedImplicitly] public static string ContentEditReviewMessage = "You are trying to edit a content that is currently awaiting approval. If you wish to edit the song it will be sent back to working state. Are you sure you want to edit?";
		[UsedImplicitly] public const string SupportEmailAddress = "help@dalnodex.com";
		[UsedImplicitly] public const string SupportEmailContent = "";
		[UsedImplicitly] public const string SupportEmailTitle = "Help Manoké Studio";
		[UsedImplicitly] public const string TermsEmailMesasge = "A copy of these terms have been sent to the email address on record:";
		[UsedImplicitly] public const string UnknownError = "Unknown error";
		[UsedImplicitly] public const string WordCancel = "CANCEL";
		[UsedImplicitly] public const string WordConfirm = "CONFIRM";
		[UsedImplicitly] public const string WordDelete = "DELETE";
		[UsedImplicitly] public const string WordEdit = "EDIT";
		[UsedImplicitly] public const string WordNo = "NO";
		[UsedImplicitly] public const string WordOk = "OK";
		[UsedImplicitly] public const string WordYes = "YES";
		/// <summary>
		/// This is a format template. With string.Format and 12 it gives "Out of 12".
		/// </summary>
		[UsedImplicitly] public const string ClassesOrder = "Out of {0}";
		/// <summary>
		/// This title capitalises the collection name, not the content name.
		/// </summary>
		[UsedImplicitly] public static string CollectionEditTitle = "Edit " + ((string)CommerceUtility.Intance.GetValueForKey(CommerceVariableKey.SINGULAR_COLLECTION_NAME)).FirstCharToUpper();
		[UsedImplicitly] public const string YourUsernameOrPasswordIsIncorrectError = "Your username or password is incorrect";

		/// <summary>
		/// The capitalised name comes first here. A value of "abc" gives "Abc not found".
		/// </summary>
		[UsedImplicitly] public static string NotFoundContentTitle = ((string)CommerceUtility.Intance.GetValueForKey(CommerceVariableKey.SINGULAR_CONTENT_NAME)).FirstCharToUpper() + " not found";
		/// <summary>
		/// The name is inserted uncapitalised, in the middle of the sentence.
		/// </summary>
		[UsedImplicitly] public static string NotFoundContentMessage = "The server can't find the current " + CommerceUtility.Intance.GetValueForKey(CommerceVariableKey.SINGULAR_CONTENT_NAME)+ " id";
		[UsedImplicitly] public const string ExceedAllowedWorkAmountTitle = "Exceed work amount";
		[UsedImplicitly] public const string ExceedAllowedWorkAmountMessage = "You have reached the work limit allowed!";
		[UsedImplicitly] public static string PublishCollectionTitle = "Publish Album";
		[UsedImplicitly] public static string PublishCollectionMessage = "All tracks included in this album will be visible in Manokè Stage after publishing. Are you sure you want to publish it now?";
		[UsedImplicitly] public static string ContentToApproveRemovalTitle = "Remove Song";
		[UsedImplicitly] public static string ContentToApproveRemovalMessage = "Your are trying to remove a song that is waiting for approval. Its status will be set to Work in Progress.";


		#endregion

		#region Methods

		/// <summary>
		/// When isTrusted is false, where is ignored. For example, ("song", "albums", true) yields
		/// "…edit a song that has already been published… if it is already in albums."
		/// </summary>
		public static string GetContentActiveEditText(string content, string where, bool isTrusted)
		{
			return isTrusted == false
				? string.Format(ContentEditActiveMessageNotTrusted, content)
				: string.Format(ContentEditActiveMessageTrusted, content, where);
		}
		/// <summary>
		/// This is an extension method, so a null receiver still reaches the null check instead of
		/// throwing.
		/// </summary>
		public static string FirstCharToUpper(this string input)
		{
			if (string.IsNullOrEmpty(input))
				return string.Empty;
			// Only the first char changes, using char.ToUpper under the current culture. "hello
			// world" becomes "Hello world", and "a" becomes "A", because Substring(1) of a
			// one-char string is empty.
			char c = input.First();
			return $"{char.ToUpper(c)}{input.Substring(1)}";
		}

		#endregion
	}
}
