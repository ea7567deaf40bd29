using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace Elvavex.Helpers
{
	/// <summary>
	/// Reads plain values out of JSON.
	/// </summary>
	public static class JsonHelper
	{
		/// <summary>
		/// The element's string, number, bool or null; an object or array as its JSON text.
		/// </summary>
		public static object GetValue(JsonElement element)
		{
			return element.ValueKind switch
			{
				JsonValueKind.String => element.GetString(),
				JsonValueKind.Number => element.GetDouble(),
				JsonValueKind.True or JsonValueKind.False => element.GetBoolean(),
				JsonValueKind.Null => null,
				_ => element.GetRawText()
			};
		}
	}

	/// <summary>
	/// Sets members by name and converts values.
	/// </summary>
	public static class ReflectionHelper
	{
		/// <summary>
		/// Sets each public property or field of target that a key names to its formatted value.
		/// </summary>
		public static void LoadFieldsFromDictionary<T>(ref T target, IDictionary<string, object> values, Func<MemberInfo, object, object> formatting)
		{
			foreach (var pair in values)
			{
				var member = typeof(T).GetMember(pair.Key, BindingFlags.Public | BindingFlags.Instance).FirstOrDefault();
				if (member is PropertyInfo property)
					property.SetValue(target, formatting(member, pair.Value));
				else if (member is FieldInfo field)
					field.SetValue(target, formatting(member, pair.Value));
			}
		}

		/// <summary>
		/// Converts value to type.
		/// </summary>
		public static object ChangeType(object value, Type type)
		{
			if (type.IsInstanceOfType(value)) return value;
			if (type.IsEnum) return Enum.Parse(type, value.ToString());
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}
	}
}
