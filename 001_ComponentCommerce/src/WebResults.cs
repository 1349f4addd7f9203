/*
 * Translates numeric response codes into outcome values for specific operations and hands each
 * result to a delegate the caller supplies. WebResponseType at the bottom holds the shared code
 * list, and each operation pairs its own outcome enum with a static mapper method. Every mapper
 * except RegistrationsCallback switches on a single code and invokes the delegate once. Codes
 * without a case fall to a default branch, which for most operations reports NetworkProblem. No
 * branch produces a Success value, and every call uses the null-conditional invoke, so passing a
 * null delegate makes a mapper do nothing; the class keeps no state, so the mappers can be called
 * in any order.
 */
using System;
using BestHTTP;
using UnityEngine;

namespace Component_Commerce
{
	public static class WebResults
	{
		/// <summary>
		/// RegistrationsCallback can yield only InvalidEmail, NotRegistered and NetworkProblem; the
		/// other values are not produced anywhere in this class.
		/// </summary>
		public enum RegistrationsCheck
		{
			NotRegistered,
			Pending,
			Registered,
			Deleted,
			NetworkProblem,
			InvalidInput,
			InvalidEmail,
			None
		};
		/// <summary>
		/// Unlike the other mappers, this one takes an array and invokes the callback once per
		/// element, in array order. An empty array produces no call at all, and a null array throws
		/// on the foreach. For example, the codes {INVALID_EMAIL, PARSE_ERROR} yield InvalidEmail
		/// and then NetworkProblem, so the callback must tolerate several invocations.
		/// </summary>
		public static void RegistrationsCallback(Action<RegistrationsCheck> callback, WebResponseType[] webResponseListType)
		{
			foreach (var type in webResponseListType)
			{
				switch (type)
				{
					case WebResponseType.INVALID_EMAIL: callback?.Invoke(RegistrationsCheck.InvalidEmail); break;
					case WebResponseType.USER_NOT_FOUND: callback?.Invoke(RegistrationsCheck.NotRegistered); break;
					default: callback?.Invoke(RegistrationsCheck.NetworkProblem);break;
				}
			}
		}
		public enum AlbumAdd
		{
			Success,
			ProducerIdEmpty,
			AlbumNameEmpty,
			GenreEmpty,
			ThisIsNotAYear,
			PriceInvalid,
			InvalidCopyright,
			NetworkProblem
		};
		/// <summary>
		/// The string argument carries no information from this method, because every branch passes
		/// the same constant; callers must read the failure reason from the AlbumAdd value. Any
		/// unlisted code, such as PARSE_ERROR, reports NetworkProblem.
		/// </summary>
		public static void AlbumAddCallback(Action<string, AlbumAdd> callback, WebResponseType webResponseListType)
		{
			switch (webResponseListType)
			{
				case WebResponseType.ALBUM_NAME_EMPTY: callback?.Invoke("",AlbumAdd.AlbumNameEmpty); break;
				case WebResponseType.PRODUCER_ID_EMPTY: callback?.Invoke("",AlbumAdd.ProducerIdEmpty); break;
				case WebResponseType.GENRE_EMPTY: callback?.Invoke("",AlbumAdd.GenreEmpty); break;
				case WebResponseType.THIS_IS_NOT_A_YEAR: callback?.Invoke("",AlbumAdd.ThisIsNotAYear); break;
				case WebResponseType.PRICE_INVALID: callback?.Invoke("",AlbumAdd.PriceInvalid); break;
				case WebResponseType.INVALID_COPYRIGHT: callback?.Invoke("",AlbumAdd.InvalidCopyright); break;
				default: callback?.Invoke("",AlbumAdd.NetworkProblem); break;
			}
		}
		public enum TrackResult
		{
			Success,
			ProducerIdEmpty,
			ProducerNotAllowed,
			AlbumIdEmpty,
			AlbumIdInvalid,
			AlbumNotFound,
			TrackInvalid,
			SongNeedToBeApproved,
			SongIdInvalid,
			PositionOrderInvalid,
			PositionGreaterThanMaxPosition,
			PositionOrderEmpty,
			NetworkProblem
		};
		/// <summary>
		/// Eleven codes map one-to-one onto TrackResult values. The default covers everything else,
		/// including NETWORK_PROBLEM and PARSE_ERROR.
		/// </summary>
		public static void TrackErrorManagementCallback(Action<TrackResult> callback, WebResponseType webResponseListType)
		{
			switch (webResponseListType)
			{
				case WebResponseType.PRODUCER_ID_EMPTY: callback?.Invoke(TrackResult.ProducerIdEmpty); break;
				case WebResponseType.PRODUCER_NOT_ALLOWED: callback?.Invoke(TrackResult.ProducerNotAllowed); break;
				case WebResponseType.ALBUM_ID_EMPTY: callback?.Invoke(TrackResult.AlbumIdEmpty); break;
				case WebResponseType.ALBUM_ID_INVALID: callback?.Invoke(TrackResult.AlbumIdInvalid); break;
				case WebResponseType.ALBUM_NOT_FOUND: callback?.Invoke(TrackResult.AlbumNotFound); break;
				case WebResponseType.TRACK_INVALID: callback?.Invoke(TrackResult.TrackInvalid); break;
				// USER_SAVED (200) maps to SongNeedToBeApproved. SONG_NOT_APPROVED (202) has no
				// case here and falls to NetworkProblem.
				case WebResponseType.USER_SAVED: callback?.Invoke(TrackResult.SongNeedToBeApproved); break;  
				case WebResponseType.POSITION_GREATER_THAN_MAX_POSITION: callback?.Invoke(TrackResult.PositionGreaterThanMaxPosition); break;
				case WebResponseType.SONG_ID_INVALID: callback?.Invoke(TrackResult.SongIdInvalid); break;
				case WebResponseType.POSITION_ORDER_INVALID: callback?.Invoke(TrackResult.PositionOrderInvalid); break;
				case WebResponseType.POSITION_ORDER_EMPTY: callback?.Invoke(TrackResult.PositionOrderEmpty); break;
				default: callback?.Invoke(TrackResult.NetworkProblem); break;
			}
		}
		public enum AlbumPublish
		{
			Success,
			Rollback,
			ProducerNotAllowed,
			SomethingWentWrong,
			YouCantPublishThisAlbumTwice,
			YouCantPublishWithoutTracks,
			ThisAlbumIsAlreadyPublished,
			ThisAlbumHasMissingSongs,
			NetworkProblem
		};
		/// <summary>
		/// Codes named for adding an album, such as YOU_CANT_ADD_THIS_ALBUM_TWICE, are reported as
		/// the publish-specific values, so a single set of codes serves both adding and publishing.
		/// </summary>
		public static void AlbumPublishCallback(Action<AlbumPublish> callback, WebResponseType webResponseType)
		{
			switch (webResponseType)
			{
				case WebResponseType.PRODUCER_NOT_ALLOWED: callback?.Invoke(AlbumPublish.ProducerNotAllowed); break;
				case WebResponseType.ROLLBACK: callback?.Invoke(AlbumPublish.Rollback); break;
				case WebResponseType.SOMETHING_WENT_WRONG: callback?.Invoke(AlbumPublish.SomethingWentWrong); break;
				case WebResponseType.YOU_CANT_ADD_THIS_ALBUM_TWICE: callback?.Invoke(AlbumPublish.YouCantPublishThisAlbumTwice); break;
				case WebResponseType.YOU_CANT_ADD_AN_ALBUM_WITHOUT_TRACKS: callback?.Invoke(AlbumPublish.YouCantPublishWithoutTracks); break;
				case WebResponseType.YOU_CANT_ADD_AN_ALBUM_MISSING_SONG: callback?.Invoke(AlbumPublish.ThisAlbumHasMissingSongs); break;
				default: callback?.Invoke(AlbumPublish.NetworkProblem); break;
			}
		}
		public enum ContentsAdd
		{
			Success,
			SongAlreadyRegistrered,
			OnlyTeacherCanCreateALesson,
			FlagIsLessonShouldHaveValue,
			ExceedAllowedWorkAmount,
			NetworkProblem,
			NetworkError
		};
		/// <summary>
		/// Four codes have their own ContentsAdd values and every other code reports
		/// NetworkProblem. A validation code such as INVALID_EMAIL would therefore also surface as
		/// a network problem.
		/// </summary>
		public static void ContentsAddCallback(Action<ContentsAdd> callback, WebResponseType webResponseListType)
		{
			switch (webResponseListType)
			{
				case WebResponseType.SONG_ALREADY_REGISTERED: callback?.Invoke(ContentsAdd.SongAlreadyRegistrered); break;
				case WebResponseType.ONLY_A_TEACHER_CAN_CREATE_A_LESSON: callback?.Invoke(ContentsAdd.OnlyTeacherCanCreateALesson); break;
				case WebResponseType.FLG_LESSON_MUST_BE_0_OR_1: callback?.Invoke(ContentsAdd.FlagIsLessonShouldHaveValue); break;
				case WebResponseType.EXCEED_ALLOWED_WORK_AMOUNT: callback?.Invoke(ContentsAdd.ExceedAllowedWorkAmount); break;
				default: callback?.Invoke(ContentsAdd.NetworkProblem); break;
			}
		}
		public enum RequestsAccept
		{
			Success,
			RequestTaken,
			NetworkProblem,
			SongNotFound,
			ExceedAllowedWorkAmount
		};
		/// <summary>
		/// requestData is passed back untouched alongside the outcome, which lets a caller that
		/// issued several accept requests tell which one the result belongs to.
		/// SONG_ALREADY_REGISTERED (700) is reported as RequestTaken, while the separate
		/// REQUEST_TAKEN code (303) has no case and falls to NetworkProblem.
		/// </summary>
		public static void RequestsAcceptCallback(Action<RequestsAccept,Content> callback, Content requestData, WebResponseType webResponseListType)
		{
			switch (webResponseListType)
			{
				case WebResponseType.EXCEED_ALLOWED_WORK_AMOUNT: callback?.Invoke(RequestsAccept.ExceedAllowedWorkAmount, requestData); break;
				case WebResponseType.SONG_ALREADY_REGISTERED: callback?.Invoke(RequestsAccept.RequestTaken, requestData); break;
				default: callback?.Invoke(RequestsAccept.NetworkProblem, requestData); break;
			}
		}
		
		public enum UserAuthenticate
		{
			Success,
			InvalidUser,
			InvalidPassword,
			DeletedUser,
			InactiveUser,
			NetworkProblem
		};
		/// <summary>
		/// Several codes collapse into one outcome, so the caller cannot tell the paired causes
		/// apart. INACTIVE_USER and UNAPPROVED_USER both give InactiveUser, and INVALID_PASSWORD
		/// and WRONG_PASSWORD both give InvalidPassword.
		/// </summary>
		public static void UserAuthenticateCallback(Action<UserAuthenticate> callback, WebResponseType webResponseListType)
		{
			switch (webResponseListType)
			{
				case WebResponseType.INACTIVE_USER: callback?.Invoke(UserAuthenticate.InactiveUser); break;
				case WebResponseType.UNAPPROVED_USER: callback?.Invoke(UserAuthenticate.InactiveUser); break;
				case WebResponseType.INVALID_PASSWORD: callback?.Invoke(UserAuthenticate.InvalidPassword); break;
				case WebResponseType.WRONG_PASSWORD: callback?.Invoke(UserAuthenticate.InvalidPassword); break;
				case WebResponseType.USER_NOT_FOUND: callback?.Invoke(UserAuthenticate.InvalidUser); break;
				case WebResponseType.DELETED_USER: callback?.Invoke(UserAuthenticate.DeletedUser); break;
				default: callback?.Invoke(UserAuthenticate.NetworkProblem); break;
			}
		}
		
		public enum UserPasswordForgot
		{
			Success,
			UserNotFound,
			NetworkProblem
		};
		/// <summary>
		/// Only USER_NOT_FOUND has its own outcome; every other code, such as INVALID_EMAIL,
		/// reports NetworkProblem.
		/// </summary>
		public static void UserForgotPasswordCallback(Action<UserPasswordForgot> callback, WebResponseType webResponse)
		{
			if (webResponse == WebResponseType.USER_NOT_FOUND) callback?.Invoke(UserPasswordForgot.UserNotFound);
			else callback?.Invoke(UserPasswordForgot.NetworkProblem);
		}
		
		public enum UserPasswordChange
		{
			Success,
			InvalidPassword,
			NetworkProblem
		};
		/// <summary>
		/// This follows the password cases of UserAuthenticateCallback: both password codes map to
		/// InvalidPassword, and everything else maps to NetworkProblem.
		/// </summary>
		public static void UserPasswordCallback(Action<UserPasswordChange> callback, WebResponseType webResponseListType)
		{
			switch (webResponseListType)
			{
				case WebResponseType.INVALID_PASSWORD: callback?.Invoke(UserPasswordChange.InvalidPassword); break;
				case WebResponseType.WRONG_PASSWORD: callback?.Invoke(UserPasswordChange.InvalidPassword); break;
				default: callback?.Invoke(UserPasswordChange.NetworkProblem); break;
			}
		}

		public enum ContentsDownload
		{
			Success,
			NoFile,
			NetworkProblem,
		};

		/// <summary>
		/// The byte array argument is null in both branches, so the callback must not read file
		/// data on these paths. MISSING_FILE gives NoFile, while the related codes 501 to 503 fall
		/// to NetworkProblem.
		/// </summary>
		public static void ContentsDownloadCallback(Action<ContentsDownload, byte[]> callback, WebResponseType webResponseListType)
		{
			if (webResponseListType == WebResponseType.MISSING_FILE) callback?.Invoke(ContentsDownload.NoFile,null);
			else callback?.Invoke(ContentsDownload.NetworkProblem, null);
		}
		
		public enum ContentRemoveCheck
		{
			IsLessonSong,
			SongWillBeBackInThePool,
			UserDontHavePermissionToDeleteThisSong,
			SongWillBeDeleted
		};

		/// <summary>
		/// ContentRemoveCheck has no network-failure member, and the default here is IsLessonSong.
		/// Any code without a case, NETWORK_PROBLEM and PARSE_ERROR included, is therefore reported
		/// as IsLessonSong.
		/// </summary>
		public static void CheckContentRemovalCallback(Action<ContentRemoveCheck> callback, WebResponseType webResponseType)
		{
			switch (webResponseType)
			{
				case WebResponseType.THIS_SONG_WILL_BE_REMOVED_AND_ITS_REQUEST_WILL_BE_BACK_IN_THE_POLL:
					callback?.Invoke(ContentRemoveCheck.SongWillBeBackInThePool);break;
				case WebResponseType.THIS_SONG_WILL_BE_DELETED_AND_HAVE_ITS_REQUEST_DELETED:
					callback?.Invoke(ContentRemoveCheck.SongWillBeDeleted);break;
				case WebResponseType.THIS_USER_WONT_BE_ABLE_TO_REMOVE_THIS_SONG: 
					callback?.Invoke(ContentRemoveCheck.UserDontHavePermissionToDeleteThisSong);break;
				default: callback?.Invoke(ContentRemoveCheck.IsLessonSong); break;
			}
		}

		public enum ContentRemove
		{
			Success,
			UserCantDeleteASongThatIsAttachedToAClassOrAlbum,
			UserCantDeleteASongThatIsAttachedToAnAlbum,
			UserCantDeleteASongThatIsAttachedToAClass,
			UnknownError
		};
		/// <summary>
		/// The bool passed to the callback is false in every branch. Code 73 maps to the combined
		/// class-or-album value, while 74 and 75 select the values for a single relation.
		/// </summary>
		public static void ContentRemovalCallback(Action<bool,ContentRemove> callback, WebResponseType webResponseType)
		{
			switch (webResponseType)
			{
				case WebResponseType.CANT_DELETE_A_LESSON_THAT_HAVE_RELATIONS: 
					callback?.Invoke(false,ContentRemove.UserCantDeleteASongThatIsAttachedToAClassOrAlbum);break;
				case WebResponseType.CANT_DELETE_A_LESSON_THAT_HAVE_RELATIONS_WITH_A_CLASS: 
					callback?.Invoke(false,ContentRemove.UserCantDeleteASongThatIsAttachedToAClass);break;
				case WebResponseType.CANT_DELETE_A_LESSON_THAT_HAVE_RELATIONS_WITH_AN_ALBUM: 
					callback?.Invoke(false,ContentRemove.UserCantDeleteASongThatIsAttachedToAnAlbum);break;
				default: callback?.Invoke(false, ContentRemove.UnknownError); break;
			}
		}
		
		public enum UserDelete
		{
			Success,
			InvalidPassword,
			NetworkProblem,
		};
		/// <summary>
		/// Only INVALID_PASSWORD gets its own value here. WRONG_PASSWORD, which the authentication
		/// and password-change mappers treat as an invalid password, falls to NetworkProblem in
		/// this mapper.
		/// </summary>
		public static void UserDeleteCallback(Action<UserDelete> callback, WebResponseType webResponseListType)
		{
			if (webResponseListType == WebResponseType.INVALID_PASSWORD) callback?.Invoke(UserDelete.InvalidPassword);
			else callback?.Invoke(UserDelete.NetworkProblem);
		}
		/// <summary>
		/// Numbers are set explicitly and do not follow declaration order: the block from 44 to 76
		/// is declared after 702, and values such as 47, 55, 60 and 64 are absent. Each number must
		/// stay unique among members used together in one switch, because two case labels with the
		/// same constant value do not compile.
		/// </summary>
		public enum WebResponseType
		{
			INVALID_PASSWORD = 1,
			INVALID_CITY = 2,
			INVALID_STATE = 3,
			INVALID_ZIPCODE = 4,
			FIRSTNAME_EMPTY = 5,
			LASTNAME_EMPTY = 6,
			INVALID_EMAIL = 7, //client
			EMAIL_ALREADY_EXISTS = 8,
			INVALID_COUNTRY_CODE = 9,
			INVALID_PHONE_NUMBER = 10,
			INVALID_PHONE_NUMBER_FOR_COUNTRY = 11, //client
			INVALID_ADDRESS_PO_BOX = 12,
			INVALID_ADDRESS = 13,
			WRONG_PASSWORD = 14,
			USER_SAVED = 200,
			INACTIVE_USER = 201,
			SONG_NOT_APPROVED = 202,
			SIMULATE_PROBLEM = 300, //for tests only, double check that the button is not active in the production environment
			NETWORK_PROBLEM = 301, //BestHttp
			PARSE_ERROR = 302,
			REQUEST_TAKEN = 303,
			NO_RESULTS_FOUND = 304,
			USER_FOUND = 400,
			/// <summary>
			/// USER_NOT_FOUND is shared by three mappers: registration reports NotRegistered,
			/// authentication reports InvalidUser and forgot-password reports UserNotFound.
			/// </summary>
			USER_NOT_FOUND = 401,
			UNAPPROVED_USER = 402, //means that the dorderia is still not approved by the admin
			INVALID_PRODUCER = 403,
			MISSING_FILE = 500,
			MISSING_USER_ID_FOR_FILE = 501,
			MISSING_FILE_GUID_FOR_FILE = 502,
			MISSING_FILE_EXTENSION = 503,
			EXCEED_ALLOWED_WORK_AMOUNT = 600,
			SONG_REMOVED = 601,
			/// <summary>
			/// The meaning of this code depends on the mapper: ContentsAddCallback reports
			/// SongAlreadyRegistrered, while RequestsAcceptCallback reports RequestTaken.
			/// </summary>
			SONG_ALREADY_REGISTERED = 700,
			FLG_LESSON_MUST_BE_0_OR_1 = 701,
			ONLY_A_TEACHER_CAN_CREATE_A_LESSON = 702,
			PRODUCER_ID_EMPTY = 44,
			ALBUM_NAME_EMPTY = 45,
			GENRE_EMPTY = 46,
			PRODUCER_NOT_ALLOWED = 50,
			THIS_IS_NOT_A_YEAR = 51,
			PRICE_INVALID = 52,
			INVALID_COPYRIGHT = 53,
			ALBUM_ID_EMPTY = 54,
			POSITION_ORDER_EMPTY = 56,
			ALBUM_ID_INVALID = 57,
			SONG_ID_INVALID = 58,
			POSITION_ORDER_INVALID = 59,
			ALBUM_NOT_FOUND = 61,
			TRACK_INVALID = 62,
			POSITION_GREATER_THAN_MAX_POSITION = 63,
			ROLLBACK = 65,
			SOMETHING_WENT_WRONG = 66,
			YOU_CANT_ADD_THIS_ALBUM_TWICE = 67,
			YOU_CANT_ADD_AN_ALBUM_WITHOUT_TRACKS = 68,
			YOU_CANT_ADD_AN_ALBUM_MISSING_SONG = 69,
			THIS_SONG_WILL_BE_REMOVED_AND_ITS_REQUEST_WILL_BE_BACK_IN_THE_POLL = 70,
			THIS_SONG_WILL_BE_DELETED_AND_HAVE_ITS_REQUEST_DELETED = 71,
			THIS_USER_WONT_BE_ABLE_TO_REMOVE_THIS_SONG = 72,
			CANT_DELETE_A_LESSON_THAT_HAVE_RELATIONS = 73,
			CANT_DELETE_A_LESSON_THAT_HAVE_RELATIONS_WITH_A_CLASS = 74,
			CANT_DELETE_A_LESSON_THAT_HAVE_RELATIONS_WITH_AN_ALBUM = 75,
			/// <summary>
			/// DELETED_USER is read only by UserAuthenticateCallback; every other mapper sends it
			/// to its default branch.
			/// </summary>
			DELETED_USER=76
		};
	}
}
