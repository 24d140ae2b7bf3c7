// Stand-in for MvvmCross 5's type-registration helpers (not served here): the creatable types of
// an assembly, filtered by name or base type, registered by the interfaces they implement.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MvvmCross.Platform.IoC
{
    public static class MvxTypeExtensions
    {
        public static IEnumerable<Type> CreatableTypes(this Assembly assembly)
        {
            return assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters
                                                  && t.GetConstructors(BindingFlags.Public | BindingFlags.Instance).Length > 0);
        }

        public static IEnumerable<Type> EndingWith(this IEnumerable<Type> types, string endingWith)
        {
            return types.Where(t => t.Name.EndsWith(endingWith, StringComparison.Ordinal));
        }

        public static IEnumerable<Type> Inherits<T>(this IEnumerable<Type> types)
        {
            return types.Where(t => typeof(T).IsAssignableFrom(t));
        }

        public static IEnumerable<KeyValuePair<Type, Type>> AsInterfaces(this IEnumerable<Type> types)
        {
            return types.SelectMany(t => t.GetInterfaces().Select(i => new KeyValuePair<Type, Type>(i, t)));
        }

        /// <summary>Each implementation is built once, on first use, and shared by all its interfaces.</summary>
        public static void RegisterAsLazySingleton(this IEnumerable<KeyValuePair<Type, Type>> pairs)
        {
            foreach (var group in pairs.GroupBy(p => p.Value))
            {
                var implementation = group.Key;
                var instance = new Lazy<object>(() => Mvx.IocConstruct(implementation), true);
                foreach (var pair in group)
                {
                    MvxIoCProvider.Instance.RegisterLazySingleton(pair.Key, () => instance.Value);
                }
            }
        }
    }
}
