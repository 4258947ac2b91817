// Stand-in for the ObscuredPrefs plug-in: plain values in memory, and in a plain JSON file when the starter names one
// (Load), so that a saved game can be given as input and is kept between runs. It encrypts nothing.
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public static class ObscuredPrefs
	{
		static Dictionary<string, object> values = new Dictionary<string, object>();
		static string file;

		// Starts from the saved game in that file, or from nothing when it is null or not there yet.
		public static void Load(string path)
		{
			file = path;
			values = new Dictionary<string, object>();
			if (path != null && File.Exists(path))
				foreach (var pair in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)))
					values[pair.Key] = pair.Value.ValueKind == JsonValueKind.Number ? pair.Value.GetInt32() : pair.Value.GetString();
		}

		public static string GetString(string key) { return values.TryGetValue(key, out object value) ? (string)value : ""; }
		public static int GetInt(string key) { return values.TryGetValue(key, out object value) ? (int)value : 0; }
		public static void SetString(string key, string value) { Set(key, value); }
		public static void SetInt(string key, int value) { Set(key, value); }

		static void Set(string key, object value)
		{
			values[key] = value;
			if (file != null)
				File.WriteAllText(file, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
		}
	}
}
