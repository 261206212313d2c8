// Replaces the Spine runtime: its JSON reader (objects, arrays, numbers as float, strings, bools, null).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Spine {
	public static class Json {
		public static object Deserialize (TextReader text) {
			using (JsonTextReader reader = new JsonTextReader(text) { DateParseHandling = DateParseHandling.None })
				return Convert(JToken.ReadFrom(reader));
		}

		private static object Convert (JToken token) {
			switch (token.Type) {
			case JTokenType.Object:
				return ((JObject)token).Properties().ToDictionary(p => p.Name, p => Convert(p.Value));
			case JTokenType.Array:
				return token.Select(Convert).ToList();
			case JTokenType.Integer:
			case JTokenType.Float:
				return token.Value<float>();
			case JTokenType.Boolean:
				return token.Value<bool>();
			case JTokenType.Null:
				return null;
			default:
				return token.Value<string>();
			}
		}
	}
}
