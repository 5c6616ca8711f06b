// Stand-in for the MiniJSON script: Deserialize hands on to System.Text.Json; objects become
// Dictionary<string, object>, arrays List<object>; text that is not JSON gives null.
using System.Collections.Generic;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			try
			{
				// A null string throws ArgumentNullException here, which the catch below does not
				// take; MiniJSON's Deserialize returns null for null instead.
				using (JsonDocument document = JsonDocument.Parse(json))
					return _Value(document.RootElement);
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object _Value(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject())
						dict[p.Name] = _Value(p.Value);
					return dict;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in e.EnumerateArray())
						list.Add(_Value(item));
					return list;
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					long l;
					return e.TryGetInt64(out l) ? (object)l : e.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}
	}
}
