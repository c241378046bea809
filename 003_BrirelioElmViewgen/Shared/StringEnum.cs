using System;
using System.Reflection;

namespace Brirelio.Elm.Viewgen.Shared
{
    /// <summary>
    /// A string value for an enum member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class StringValueAttribute : Attribute
    {
        public StringValueAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }

    /// <summary>
    /// Reads the <see cref="StringValueAttribute"/> of enum members.
    /// </summary>
    public static class StringEnum
    {
        /// <summary>
        /// The member's string value, or null when it has none.
        /// </summary>
        public static string GetStringValue(Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            var attribute = field == null ? null : (StringValueAttribute)Attribute.GetCustomAttribute(field, typeof(StringValueAttribute));
            return attribute == null ? null : attribute.Value;
        }
    }
}
