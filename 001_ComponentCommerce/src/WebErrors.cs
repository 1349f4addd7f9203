/*
 * Error codes the web backend returns, kept as string constants so response text can be checked
 * against named values rather than repeated literals.
 */
namespace Component_Commerce
{	 
    /// <summary>
    /// Operational errors returned by the Web
    /// </summary>
    public static class WebErrors
	{
		public const string DeletedUser = "USER_DELETED";
		public const string InvalidInput = "INVALID_INPUT";
		public const string InvalidPassword = "INVALID_PASSWORD";
		public const string InvalidProducer = "INVALID_PRODUCER";
		/// <summary>
		/// The next four codes name something missing from a file: a user id, a file guid, the file
		/// itself, or its extension.
		/// </summary>
		public const string NoUserId = "MISSING_USER_ID_FOR_FILE";
		public const string NoUserGuid = "MISSING_FILE_GUID_FOR_FILE";
		public const string NoFile = "MISSING_FILE";
		public const string NoFileExtension = "MISSING_FILE_EXTENSION";
		public const string PendingUser = "PENDING_PRODUCER";
		public const string RegisteredUser = "USER_FOUND";
		public const string RequestTaken = "REQUEST_TAKEN";
		public const string UserNotRegistered = "USER_NOT_FOUND";
	}
}
