/*
 * Round-trips objects to and from JSON with Newtonsoft.Json through one shared settings object. On
 * write it omits null members, on read it ignores unknown members, and it embeds no type names.
 */
using Newtonsoft.Json;

namespace IxdeLia.Serialization.Json
{
    public class JsonSerializerWrapper
    {
        public static readonly JsonSerializerSettings JsonSerializerSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.None,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore
        };

        public static string SerializeObject<T>(T objectToSerialize)
        {
            return JsonConvert.SerializeObject(objectToSerialize, JsonSerializerSettings);
        }

        public static T DeserializeObject<T>(string stringToDeserialize, JsonConverter converter = null)
        {
            if (converter is null)
            {
                return JsonConvert.DeserializeObject<T>(stringToDeserialize, JsonSerializerSettings);
            }

            // A supplied converter is used instead of the shared settings, so null and
            // missing-member handling from those settings are not applied on this path.
            return JsonConvert.DeserializeObject<T>(stringToDeserialize, converter);
        }
    }
}
