// Stand-in for the JSON helper plug-in: Hashtable for objects, ArrayList for arrays, double for numbers, string, bool
// and null; JsonDecode gives null for text that is not JSON. System.Text.Json does the parsing and the writing.
using System.Collections;
using System.Linq;
using System.Text.Json;

public class JSON
{
	public static object JsonDecode(string json)
	{
		try
		{
			return Read(JsonDocument.Parse(json).RootElement);
		}
		catch (JsonException)
		{
			return null;
		}
	}

	static object Read(JsonElement element)
	{
		switch (element.ValueKind)
		{
			case JsonValueKind.Object: return new Hashtable(element.EnumerateObject().ToDictionary(p => p.Name, p => Read(p.Value)));
			case JsonValueKind.Array: return new ArrayList(element.EnumerateArray().Select(Read).ToList());
			case JsonValueKind.Number: return element.GetDouble();
			case JsonValueKind.String: return element.GetString();
			case JsonValueKind.True: return true;
			case JsonValueKind.False: return false;
			default: return null;
		}
	}

	public static string JsonEncode(object json) { return JsonSerializer.Serialize(json); }
}
