/*
 * Defines the enumerations the commerce code shares: the levels of a class tree, the review states
 * of content and collections, notification filters, lookup data kinds, table adapter kinds,
 * registration form fields, and the keys and kinds of configurable branding variables. Many
 * members carry explicit numbers, so the value of each member stays fixed even if members are
 * reordered.
 */
namespace Component_Commerce
{	 
    /// <summary>
	/// Firt the HEAD, then the TAIL
	/// </summary>
	public enum ClassNodeType
	{ 
		/// <summary>
		/// Levels run from the outermost, Class at 0, down to Lesson at 3.
		/// </summary>
		Class = 0,
		Module = 1,
		Topic = 2,		
		Lesson = 3,
		/// <summary>
		/// None comes after the deepest level, Lesson.
		/// </summary>
		None = 4
	}

	[System.Serializable]
	public enum ContentState
	{
		Working = 0,
		ToApprove = 1,
		Approved = 2,
		Expired = 3
	}

	[System.Serializable]
	public enum CollectionState
	{
		Working = 0,
		Published = 1
	}

	[System.Serializable]
	public enum NotificationState
	{
		/// <summary>
		/// All is -1, outside the values 0 and 1 used by Unread and Read.
		/// </summary>
		All = -1,
		Unread = 0,
		Read = 1
	}

	public enum DataRequestType
	{
		LANGUAGES = 0,
		GENRES = 1,
		TAGS = 2
	}

	public enum TableAdapterType
	{
		ApprovedInstance = 0,
		ReviewInstance = 1,
		WorkingInstace = 2,
		RequestInstance = 3,
		SalesMonthTableInstance = 4,
		PaymentsTableInstance = 5,
		WorkingCollection = 6,
		PublishedCollection = 7,
		SimilarRequests = 8,
		ChooseSongsCollection = 9
	}

	public enum FormInputs
	{
	    /// <summary>
	    /// Numbering starts at 1, so no field has the enum default of 0.
	    /// </summary>
	    NAME_FIELD = 1,
	    LAST_NAME_FIELD = 2,
	    BACKGROUND_FIELD = 3,
	    COUNTRY_FIELD = 4,
	    MAIN_PASSWORD_FIELD = 5,
	    REPEAT_PASSWORD_FIELD = 6,
	    EMAIL_FIELD = 7,
	    WORK_FIELD = 8,
	    UPLOAD_PHOTO_FIELD = 9,
	    UPLOAD_PORTFOLIOLINK1_FIELD = 10,
	    UPLOAD_PORTFOLIOLINK2_FIELD = 11,
	    UPLOAD_PORTFOLIOLINK3_FIELD = 12,
	    UPLOAD_FILE1_FIELD = 13,
	    UPLOAD_FILE2_FIELD = 14,
	    UPLOAD_FILE3_FIELD = 15,
	    PHONE_FIELD = 16,
        IS_TEACHER_FIELD = 17,
        IS_PRODUCER_FIELD = 18
    }

    public enum CommerceVariableKey
    {
        PROJECT_NAME,
        SINGULAR_CONTENT_NAME,
        PLURAL_CONTENT_NAME,
        PROFESSION,
        SELLER_PROFESSION,
        SINGULAR_COLLECTION_NAME,
        PLURAL_COLLECTION_NAME,

        /// <summary>
        /// The first group takes 0 to 6 implicitly, then each group restarts at a round number:
        /// logos at 10 to 12, colors at 20 to 28, animator buttons at 30 to 32.
        /// </summary>
        LOGO_IMAGE_64 = 10,
        LOGO_IMAGE_128,
        LOGO_IMAGE_256,

        BACKGROUND_COLOR = 20,
        TITLE_COLOR,
        TEXT_COLOR,
        IMAGE_COLOR,
        POPUP_TEXT_COLOR,
        POPUP_BACKGROUND_COLOR,
        TEXT_ERROR_COLOR,
        POPUP_SUBTITLE_FOOTER_COLOR,
        NOTIFICATION_ALERT_COLOR,
        SUBMIT_ANIMATOR_BUTTON_COLOR = 30,
        REJECT_ANIMATOR_BUTTON_COLOR,
        DEFAULT_ANIMATOR_BUTTON
    }

    public enum CommerceVariableType
    {
        STRING,
        COLOR,
        TEXTURE2D,
        ANIMATOR
    }
}
