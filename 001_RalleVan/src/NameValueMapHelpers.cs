using System;
using System.Globalization;
using System.Linq;

namespace RalleVan;

/// <summary>
/// Reads the options that a caller of the automation interface passes in a name-value map.
/// </summary>
internal static class NameValueMapHelpers
{
    /// <summary>
    /// The value named name as a T: defaultValue when the map has no such value (or is null), an
    /// array of objects as strings, a number as an enum value, other values converted.
    /// </summary>
    public static T Get<T>(Inventor.NameValueMap map, string name, T defaultValue)
    {
        object value;
        try
        {
            value = map[name];
        }
        catch (Exception)
        {
            return defaultValue;
        }

        if (value is T typed)
            return typed;
        if (value == null)
            return defaultValue;
        if (typeof(T) == typeof(string[]) && value is object[] objects)
            return (T)(object)objects.Select(item => Convert.ToString(item, CultureInfo.InvariantCulture)).ToArray();
        if (typeof(T).IsEnum)
            return (T)Enum.ToObject(typeof(T), value);
        return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }
}
