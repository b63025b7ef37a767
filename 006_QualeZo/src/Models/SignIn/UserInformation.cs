/*
 * User profile read from JSON with System.Text.Json; the attributes map lowercase and snake_case
 * keys onto these properties.
 */
using System.Text.Json.Serialization;

namespace QualeZo.Models.SignIn
{
	public class UserInformation
	{
		[JsonPropertyName("sub")]
		public string Sub { get; set; }

		[JsonPropertyName("name")]
		public string Name { get; set; }

		[JsonPropertyName("email")]
		public string Email { get; set; }

		[JsonPropertyName("is_profile_completed")]
		public bool Is_Profile_Completed { get; set; }
	}
}
