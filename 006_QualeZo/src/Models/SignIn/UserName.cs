/*
 * Wraps a single name that serializes to JSON under the key name.
 */
using System.Text.Json.Serialization;

namespace QualeZo.Models.SignIn
{
	public class UserName
	{
		[JsonPropertyName("name")]
		public string Name { get; private set; }

		public UserName(string name)
		{
			Name = name;
		}
	}
}
