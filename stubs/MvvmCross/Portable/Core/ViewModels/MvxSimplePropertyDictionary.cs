// Stand-in for MvvmCross 5's parameter bundling (not served here): an object's readable simple
// properties to strings (Guid and enums by name, numbers invariant) and back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace MvvmCross.Core.ViewModels
{
    public static class MvxSimplePropertyDictionary
    {
        public static IDictionary<string, string> ToSimplePropertyDictionary(this object input)
        {
            var result = new Dictionary<string, string>();
            if (input == null)
            {
                return result;
            }

            // An IDictionary<string, string> input, which MvvmCross gives back as it is, is read
            // here like any other object, so only its simple properties such as Count and
            // IsReadOnly come out.
            foreach (var property in input.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                                          .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && IsSimpleType(p.PropertyType)))
            {
                var value = property.GetValue(input);
                result[property.Name] = value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return result;
        }

        public static bool IsSimpleType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(Guid)
                || type == typeof(decimal) || type == typeof(DateTime);
        }

        public static object ReadValue(string value, Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type);
            if (value == null)
            {
                return type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
            }
            type = underlying ?? type;
            if (type.IsEnum)
            {
                return Enum.Parse(type, value);
            }
            if (type == typeof(Guid))
            {
                return Guid.Parse(value);
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
