/*
 * Lets Json.NET read a JSON object into a property typed as IT. It creates a concrete object from
 * a factory and then populates that object from the JSON. Register<T> must run before any ReadJson
 * to set the factory. The factory is static, so every converter instance for the same IT shares
 * it. Writing is not supported.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace torvelia.Client.ToolbarUi.Utilities
{
	public class JsonPropertyConverter<IT> : JsonConverter
	{
		static Func<IT> Create;

		public override bool CanWrite { get { return false; } }
		public override bool CanRead { get { return true; } }

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			var	obj = JObject.Load(reader);
			
			object sett = null;
			sett = Create();

			serializer.Populate(obj.CreateReader(), sett);

			return sett;
		}

		public static void Register<T>() where T: IT, new()
		{
			Create = () => (IT)new T(); ;
		}

		public override bool CanConvert(Type objectType) {
			throw new NotSupportedException();
		}
	}
}
