// Stand-in for the Gson JSON tree (GoogleGson binding): objects, arrays and primitives, printed as compact JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GoogleGson
{
    public abstract class JsonElement
    {
        public JsonObject AsJsonObject => this as JsonObject ?? throw new InvalidOperationException("Not a JSON Object: " + this);

        public JsonArray AsJsonArray => this as JsonArray ?? throw new InvalidOperationException("Not a JSON Array: " + this);

        public virtual string AsString => throw new InvalidOperationException(GetType().Name + " has no string value");

        public override string ToString() => ToToken().ToString(Formatting.None);

        internal abstract JToken ToToken();

        internal static JToken ReadToken(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                return JToken.Load(reader);
            }
        }

        internal static JsonElement FromToken(JToken token)
        {
            switch (token)
            {
                case null:
                    return null;
                case JObject jObject:
                    var result = new JsonObject();
                    foreach (JProperty property in jObject.Properties())
                    {
                        result.Add(property.Name, FromToken(property.Value));
                    }
                    return result;
                case JArray jArray:
                    return new JsonArray(jArray.Select(FromToken).ToList());
                default:
                    // A JSON null arrives as a null-typed JValue, so it becomes a JsonPrimitive
                    // here, not Gson's JsonNull.
                    return new JsonPrimitive((JValue)token);
            }
        }
    }

    public class JsonObject : JsonElement
    {
        private readonly Dictionary<string, JsonElement> members = new Dictionary<string, JsonElement>();

        public void Add(string property, JsonElement value)
        {
            lock (members)
            {
                // A null value is kept as null, so Get then gives null; Gson's JsonObject stores
                // JsonNull.INSTANCE for it instead.
                members[property] = value;
            }
        }

        public JsonElement Get(string memberName)
        {
            lock (members)
            {
                return members.TryGetValue(memberName, out JsonElement value) ? value : null;
            }
        }

        public bool Has(string memberName)
        {
            lock (members)
            {
                return members.ContainsKey(memberName);
            }
        }

        internal override JToken ToToken()
        {
            lock (members)
            {
                return new JObject(members.Select(m => new JProperty(m.Key, m.Value?.ToToken() ?? JValue.CreateNull())));
            }
        }
    }

    public class JsonArray : JsonElement
    {
        private readonly List<JsonElement> elements;

        internal JsonArray(List<JsonElement> elements)
        {
            this.elements = elements;
        }

        public JsonElement Get(int index) => elements[index];

        internal override JToken ToToken() => new JArray(elements.Select(e => e?.ToToken() ?? JValue.CreateNull()));
    }

    public class JsonPrimitive : JsonElement
    {
        private readonly JValue value;

        public JsonPrimitive(string value)
        {
            this.value = new JValue(value);
        }

        public JsonPrimitive(Java.Lang.Number value)
        {
            this.value = (JValue)ReadToken(value.ToString());
        }

        internal JsonPrimitive(JValue value)
        {
            this.value = value;
        }

        public override string AsString => value.Type == JTokenType.String ? (string)value : value.ToString(Formatting.None);

        internal override JToken ToToken() => new JValue(value);
    }
}
