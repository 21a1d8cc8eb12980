using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

/// <summary>
/// Typed key/value data of the save store. Each key holds one int, float, bool or string; a getter
/// asked for a missing key, or for a key of another type, returns its default.
/// As text, each entry is one line "type key value", the three parts separated by tabs, numbers in
/// the invariant culture; a backslash, tab or line break inside a key or a string is escaped.
/// </summary>
public class StorageData
{
	private Dictionary<string, object> values = new Dictionary<string, object>();

	public bool HasKey(string key)
	{
		return values.ContainsKey(key);
	}

	public int GetIntValue(string key, int defaultValue)
	{
		return GetValue(key, defaultValue);
	}

	public float GetFloatValue(string key, float defaultValue)
	{
		return GetValue(key, defaultValue);
	}

	public bool GetBoolValue(string key, bool defaultValue)
	{
		return GetValue(key, defaultValue);
	}

	public string GetStringValue(string key, string defaultValue)
	{
		return GetValue(key, defaultValue);
	}

	private T GetValue<T>(string key, T defaultValue)
	{
		object value;
		return values.TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
	}

	public void StoreValue(string key, int value)
	{
		values[key] = value;
	}

	public void StoreValue(string key, float value)
	{
		values[key] = value;
	}

	public void StoreValue(string key, bool value)
	{
		values[key] = value;
	}

	public void StoreValue(string key, string value)
	{
		values[key] = value;
	}

	internal void Write(TextWriter writer)
	{
		foreach (KeyValuePair<string, object> entry in values) {
			string type;
			string text;
			if (entry.Value is int) {
				type = "int";
				text = ((int)entry.Value).ToString(CultureInfo.InvariantCulture);
			} else if (entry.Value is float) {
				type = "float";
				text = ((float)entry.Value).ToString("R", CultureInfo.InvariantCulture);
			} else if (entry.Value is bool) {
				type = "bool";
				text = (bool)entry.Value ? "true" : "false";
			} else {
				// A null string is written as an empty one.
				type = "string";
				text = Escape((string)entry.Value ?? "");
			}
			writer.Write(type + "\t" + Escape(entry.Key) + "\t" + text + "\n");
		}
	}

	/// <summary>
	/// Reads the lines written by Write. A line that does not parse is skipped.
	/// </summary>
	internal static StorageData Read(TextReader reader)
	{
		StorageData data = new StorageData();
		string line;
		while ((line = reader.ReadLine()) != null) {
			string[] parts = line.Split('\t');
			if (parts.Length != 3) {
				continue;
			}
			string key = Unescape(parts[1]);
			int intValue;
			float floatValue;
			switch (parts[0]) {
				case "int":
					if (int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out intValue)) {
						data.StoreValue(key, intValue);
					}
					break;
				case "float":
					if (float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue)) {
						data.StoreValue(key, floatValue);
					}
					break;
				case "bool":
					data.StoreValue(key, parts[2] == "true");
					break;
				case "string":
					data.StoreValue(key, Unescape(parts[2]));
					break;
			}
		}
		return data;
	}

	static string Escape(string text)
	{
		return text.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
	}

	static string Unescape(string text)
	{
		StringBuilder result = new StringBuilder();
		for (int i = 0; i < text.Length; i++) {
			if (text[i] == '\\' && i + 1 < text.Length) {
				i++;
				switch (text[i]) {
					case 't': result.Append('\t'); break;
					case 'r': result.Append('\r'); break;
					case 'n': result.Append('\n'); break;
					default: result.Append(text[i]); break;
				}
			} else {
				result.Append(text[i]);
			}
		}
		return result.ToString();
	}
}
