// Stand-in for the host's connector SDK: common utilities (natural sort, property paths, string
// and enum conversion) and setting extensions.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using PriraTor.Connectors.Sdk.Client;

namespace PriraTor.Connectors.Sdk.Common
{
    /// <summary>Orders strings with their digit runs compared as numbers ("Item2" before "Item10").</summary>
    public class NaturalComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            if (x == null || y == null) return x == null ? (y == null ? 0 : -1) : 1;
            var a = Regex.Split(x, @"(\d+)");
            var b = Regex.Split(y, @"(\d+)");
            for (int i = 0; i < Math.Min(a.Length, b.Length); i++)
            {
                int result = i % 2 == 1
                    ? decimal.Parse(a[i]).CompareTo(decimal.Parse(b[i]))
                    : string.Compare(a[i], b[i], StringComparison.CurrentCultureIgnoreCase);
                if (result != 0) return result;
            }
            return a.Length.CompareTo(b.Length);
        }
    }

    public static class CommonFunctions
    {
        /// <summary>
        /// Follows a property path such as "Address/City"; property names ignore case. A null on
        /// the way gives null; an unknown property throws.
        /// </summary>
        public static object GetPropertyValue(object source, string path, params char[] separators)
        {
            object value = source;
            foreach (var name in path.Split(separators))
            {
                if (value == null) return null;
                var property = value.GetType().GetProperty(name.Trim(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                    ?? throw new ArgumentException($"'{value.GetType().Name}' has no property '{name}'");
                value = property.GetValue(value);
            }
            return value;
        }

        public static IEnumerable<T> NonNull<T>(this IEnumerable<T> source)
        {
            return source.Where(item => item != null);
        }
    }

    /// <summary>Converts field text; empty text gives the type's default.</summary>
    public static class StringConverter
    {
        public static decimal ConvertToCurrency(this string value)
        {
            return string.IsNullOrWhiteSpace(value) ? 0m : decimal.Parse(value, NumberStyles.Currency, CultureInfo.CurrentCulture);
        }

        public static decimal ConvertToDecimal(this string value)
        {
            return string.IsNullOrWhiteSpace(value) ? 0m : decimal.Parse(value, NumberStyles.Number, CultureInfo.CurrentCulture);
        }

        public static int ConvertToInteger(this string value)
        {
            return string.IsNullOrWhiteSpace(value) ? 0 : int.Parse(value, NumberStyles.Integer, CultureInfo.CurrentCulture);
        }

        public static DateTime? ConvertToDate(this string value)
        {
            return string.IsNullOrWhiteSpace(value) ? (DateTime?)null : DateTime.Parse(value, CultureInfo.CurrentCulture);
        }

        public static bool ConvertToBoolean(this string value)
        {
            switch (value?.Trim().ToLowerInvariant())
            {
                case null: case "": case "false": case "no": case "n": case "0": return false;
                case "true": case "yes": case "y": case "1": return true;
                default: throw new FormatException($"'{value}' is not a yes/no value");
            }
        }
    }

    /// <summary>Enum values by their Description attribute, or their name where they have none.</summary>
    public static class EnumUtil
    {
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }

        public static string[] GetDescriptions<T>(T[] values) where T : Enum
        {
            return values.Select(value => value.GetDescription()).ToArray();
        }

        public static T GetValue<T>(this string text) where T : struct, Enum
        {
            foreach (T value in Enum.GetValues(typeof(T)))
            {
                if (string.Equals(value.GetDescription(), text?.Trim(), StringComparison.OrdinalIgnoreCase)
                    || string.Equals(value.ToString(), text?.Trim(), StringComparison.OrdinalIgnoreCase))
                    return value;
            }
            throw new ArgumentException($"'{text}' is not a valid {typeof(T).Name}");
        }
    }
}

namespace PriraTor.Connectors.Sdk.Extensions
{
    public static class SettingExtensions
    {
        /// <summary>The setting's value as a number, 0 when it is empty or not a number.</summary>
        public static int ValueAsInt32(this ISetting setting)
        {
            return int.TryParse(setting.Value, out var value) ? value : 0;
        }
    }
}
