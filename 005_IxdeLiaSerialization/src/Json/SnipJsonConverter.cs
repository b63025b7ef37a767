/*
 * Reads polymorphic snip JSON. The integer type property picks a concrete snip class, which is
 * created empty and then filled from the same JSON by the serializer. Comment snips split further
 * on whether a commentThreadId property is present. The converter is read-only: with CanWrite
 * false, Newtonsoft.Json does not use it when writing.
 */
using System;
using IxdeLia.Domain.Enums;
using IxdeLia.Domain.Models.Snips;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxdeLia.Serialization.Json
{
    public class SnipJsonConverter : JsonConverter
    {
        public override bool CanWrite => false;
        public override bool CanRead => true;

        public override bool CanConvert(Type objectType)
        {
            return typeof(BaseSnipDao).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            // The whole object is buffered so the type can be read before any instance exists, and
            // the same tokens can then be replayed into Populate.
            var jObject = JObject.Load(reader);
            // guard from invalid types getting set from source (to the enum, keep in alignment)
            var originalType = jObject["type"].Value<int>();
            // The type property is required. An integer not defined in SnipType becomes Unknown,
            // which has no case and so ends up as a plain SnipDao.
            var type = (SnipType)(Enum.IsDefined(typeof(SnipType), originalType)
                ? originalType
                : (int)SnipType.Unknown);
            BaseSnipDao target;
            switch (type)
            {
                case SnipType.Comment:
                    target = this.CreateCommentInstance(jObject);
                    break;
                case SnipType.Markup:
                    target = CreateInstance<MarkupSnipDao>();
                    break;
                case SnipType.Table:
                    target = CreateInstance<TableSnipDao>();
                    break;
                case SnipType.Redaction:
                    target = CreateInstance<RedactionSnipDao>();
                    break;
                case SnipType.Exception:
                case SnipType.Sum:
                case SnipType.Validation:
                case SnipType.Text:
                default:
                    {
                        // Answer has no case label of its own, so it reaches the default block and
                        // is split out here.
                        if (type == SnipType.Answer)
                        {
                            target = CreateInstance<AnswerSnipDao>();
                        }
                        else
                        {
                            target = CreateInstance<SnipDao>();
                        }
                        break;
                    }

            }
            // Populating the already-created instance sets its members without choosing a type a
            // second time.
            serializer.Populate(jObject.CreateReader(), target);

            return target;
        }

        private BaseSnipDao CreateCommentInstance(JObject jObject)
        {
            // allows for deserialization into different comment types based on attributes available
            if (jObject.TryGetValue("commentThreadId", out var _))
            {
                return CreateInstance<CMCommentSnipDao>();
            }

            return CreateInstance<CommentSnipDao>();
        }

        /// <summary>
        /// Every concrete snip class needs a parameterless constructor, public or not, or Activator
        /// throws MissingMethodException.
        /// </summary>
        private T CreateInstance<T>() where T : BaseSnipDao
        {
            return (T)Activator.CreateInstance(typeof(T), true); // Need to find non-public constructor.
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The serializer does not call this because CanWrite is false; a direct call throws.
            throw new NotSupportedException();
        }
    }
}
