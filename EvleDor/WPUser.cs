/*
 * Newtonsoft.Json contracts for user, login and registration replies. WPRegistrationOutput
 * combines a WPRegister, a WPToken and a WPProfile. WPRegister and WPToken share one envelope of
 * data, headers and status and differ only in their data type. Registration data nests a WPUser,
 * which in turn nests a WPDataUser and two sets of capability flags. The attributes, not the
 * property names, decide the JSON keys, including the lowercase snake-case ones.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace EvleDor
{
	public class WPDataUser
	{
		/// <summary>
		/// The nested user record keeps its ID as a string, while WPUser.ID reads a separate ID key
		/// as an int.
		/// </summary>
		[JsonProperty("ID")]
		public string ID { get; set; }

		[JsonProperty("user_login")]
		public string user_login { get; set; }

		[JsonProperty("user_pass")]
		public string user_pass { get; set; }

		[JsonProperty("user_nicename")]
		public string user_nicename { get; set; }

		[JsonProperty("user_email")]
		public string user_email { get; set; }

		[JsonProperty("user_url")]
		public string user_url { get; set; }

		[JsonProperty("user_registered")]
		public string user_registered { get; set; }

		[JsonProperty("user_activation_key")]
		public string user_activation_key { get; set; }

		[JsonProperty("user_status")]
		public string user_status { get; set; }

		[JsonProperty("display_name")]
		public string display_name { get; set; }
	}

	/// <summary>
	/// WPCaps and WPAllcaps each read a customer flag from their own object; an absent flag reads
	/// false.
	/// </summary>
	public class WPCaps
	{
		[JsonProperty("customer")]
		public bool customer { get; set; }
	}

	public class WPAllcaps
	{
		[JsonProperty("read")]
		public bool read { get; set; }

		[JsonProperty("edit_posts")]
		public bool edit_posts { get; set; }

		[JsonProperty("delete_posts")]
		public bool delete_posts { get; set; }

		[JsonProperty("customer")]
		public bool customer { get; set; }
	}

	public class WPUser
	{
		[JsonProperty("data")]
		public WPDataUser Data { get; set; }

		[JsonProperty("ID")]
		public int ID { get; set; }

		[JsonProperty("caps")]
		public WPCaps caps { get; set; }

		[JsonProperty("cap_key")]
		public string cap_key { get; set; }

		[JsonProperty("roles")]
		public IList<string> roles { get; set; }

		[JsonProperty("allcaps")]
		public WPAllcaps allcaps { get; set; }

		/// <summary>
		/// Typed object, so Newtonsoft keeps whatever JSON value appears without mapping it to a
		/// class.
		/// </summary>
		[JsonProperty("filter")]
		public object filter { get; set; }
	}

	public class WPDataRegister
	{
		[JsonProperty("User")]
		public WPUser User { get; set; }

		[JsonProperty("ConfirmationToken")]
		public string ConfirmationToken { get; set; }
	}

	public class WPRegister
	{
		[JsonProperty("data")]
		public WPDataRegister Data { get; set; }

		/// <summary>
		/// Header entries are kept as untyped objects of any shape.
		/// </summary>
		[JsonProperty("headers")]
		public IList<object> Headers { get; set; }

		/// <summary>
		/// Status reads as 0 when the key is absent.
		/// </summary>
		[JsonProperty("status")]
		public int Status {get;set;}
	}

	public class WPDataToken
	{
		[JsonProperty("Token")]
		public string Token { get; set; }

		[JsonProperty("UserEmail")]
		public string UserEmail { get; set; }

		[JsonProperty("UserNicename")]
		public string UserNicename { get; set; }

		[JsonProperty("UserDisplayName")]
		public string UserDisplayName { get; set; }

		/// <summary>
		/// A profile can arrive both here and directly on WPRegistrationOutput.
		/// </summary>
		[JsonProperty("Profile")]
		public WPProfile Profile{ get; set; }
	}

	public class WPToken
	{
		[JsonProperty("data")]
		public WPDataToken Data { get; set; }

		[JsonProperty("headers")]
		public IList<object> Headers { get; set; }

		[JsonProperty("status")]
		public int Status {get;set;}
	}

	public class WPRegistrationOutput
	{
		/// <summary>
		/// Each part is filled only when its key appears; the others stay null.
		/// </summary>
		[JsonProperty("Register")]
		public WPRegister Register { get; set; }

		[JsonProperty("Token")]
		public WPToken Token { get; set; }

		[JsonProperty("Profile")]
		public WPProfile Profile { get; set; }
	}

	/// <summary>
	/// The profile in login and registration replies; the data service maps it to UserProfile.
	/// </summary>
	public class WPProfile
	{
		[JsonProperty("UserId")]
		public string UserId { get; set; }

		[JsonProperty("FirstName")]
		public string FirstName { get; set; }

		[JsonProperty("LastName")]
		public string LastName { get; set; }

		[JsonProperty("DisplayName")]
		public string DisplayName { get; set; }

		[JsonProperty("Location")]
		public string Location { get; set; }

		[JsonProperty("City")]
		public string City { get; set; }

		[JsonProperty("Country")]
		public string Country { get; set; }

		/// <summary>
		/// FamilySize and Gender are ints, so a missing key yields 0; Birthday stays unparsed text.
		/// </summary>
		[JsonProperty("FamilySize")]
		public int FamilySize { get; set; }

		[JsonProperty("Gender")]
		public int Gender { get; set; }

		[JsonProperty("Birthday")]
		public string Birthday { get; set; }

		[JsonProperty("ProfilePicture")]
		public string ProfilePicture { get; set; }

		[JsonProperty("Machine_SN")]
		public string Machine_SN { get; set; }

		[JsonProperty("PhoneNumber")]
		public string PhoneNumber { get; set; }

		[JsonProperty("Product")]
		public string Product { get; set; }
	}
}
