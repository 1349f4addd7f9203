/*
 * Holds the registration form as plain properties and flattens it into an object array for the
 * request, where each even index is a parameter name and the next index is its value.
 */
using System;

namespace Component_Commerce
{
	public class RegistrationData
	{
		public JsonFiles[] UploadedFiles { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Password { get; set; }
		public string RepeatPassword { get; set; }
		public string Email { get; set; }
		public string Background { get; set; }
		public string Work { get; set; }
		public string Honorific { get; set; }
		public string PrefixPhoneNumber { get; set; }
		public string PhoneNumber { get; set; }
		/// <summary>
		/// Joins prefix and number, so "+44" and "7700900" give "+447700900". C# string
		/// concatenation treats a null side as empty.
		/// </summary>
		public string CompletePhoneNumber { get => PrefixPhoneNumber + PhoneNumber; }
		public string Address1 { get; set; }
		public string Address2 { get; set; }
		public string City { get; set; }
		public string State { get; set; }
		public string ZipCode { get; set; }
		public string Country { get; set; }		
		public string PreferredLanguage { get; set; }
		public string PortfolioLink1 { get; set; }
		public string PortfolioLink2 { get; set; }
		public string PortfolioLink3 { get; set; }
		public string Photo { get; set; }
		public bool IsTeacher { get; set; }
		
		/// <summary>
		/// One uploaded document: content is Base64 text, and file_guid tags the form slot it came
		/// from.
		/// </summary>
		public struct JsonFiles {
			public string content { get; set; }
			public string extension { get; set; }
			public string file_guid { get; set; }
			public string title { get; set; }
			public string description { get; set; }
		}

		/// <summary>
		/// Holds 23 name/value pairs in 46 slots, and RepeatPassword is not sent. testUser is
		/// always "false", creationDate is recomputed on every read in the local short date format,
		/// and IsTeacher goes out as "1" or "0".
		/// </summary>
		public object[] RegistrationDataParamters
		{	
			get
			{
				return new object[]
				{
					"email",
					Email,
					"firstName",
					FirstName,
					"lastName",
					LastName,
					"password",
					Password,
					"address1",
					Address1,
					"address2",
					Address2,
					"city",
					City,
					"state",
					State,
					"zipCode",
					ZipCode,
					"countryCode",
					Country,
					"phoneNumber",
					CompletePhoneNumber,
					"honorific",
					Honorific,
					"photo",
					Photo,
					"background",
					Background,
					"work",
					Work,
					"testUser",
					"false",
					"preferredLanguage",
					PreferredLanguage,
					"creationDate",
					DateTime.Now.ToShortDateString(),
					"proofOfWorkLink1",
					PortfolioLink1,
					"proofOfWorkLink2",
					PortfolioLink2,
					"proofOfWorkLink3",
					PortfolioLink3,
					"files", 
					UploadedFiles,
					"flg_teacher",
					IsTeacher ? "1" : "0"
				};
			}
		}
	}
}
