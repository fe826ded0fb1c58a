// Stand-in for the PriraTor host SDK: enum values and their [Description] texts.

using System;
using System.ComponentModel;

namespace PriraTor.Connectors.Sdk.Common
{
    public static class EnumUtil
    {
        /// <summary>
        /// The value's [Description], or its name when it has none.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var name = value.ToString();
            var field = value.GetType().GetField(name);
            var attribute = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute == null ? name : attribute.Description;
        }

        /// <summary>
        /// The value whose description or name is the text (any case).
        /// </summary>
        public static T GetValue<T>(this string description) where T : struct, Enum
        {
            foreach (T value in Enum.GetValues(typeof(T)))
            {
                var enum_value = (Enum)(object)value;
                if (string.Equals(enum_value.GetDescription(), description, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(enum_value.ToString(), description, StringComparison.OrdinalIgnoreCase))
                {
                    return value;
                }
            }

            throw new ArgumentException("'" + description + "' is not a value of " + typeof(T).Name);
        }
    }
}
