// Stand-in for MvvmCross 5's value-converter registry (not served here): converters are found by
// name, "Visibility" for a class VisibilityConverter or VisibilityValueConverter, in the
// assemblies a setup hands in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MvvmCross.Platform.Converters
{
    public interface IMvxValueConverterLookup
    {
        IMvxValueConverter Find(string name);
    }

    public class MvxValueConverterLookup : IMvxValueConverterLookup
    {
        private readonly Dictionary<string, IMvxValueConverter> _converters = new Dictionary<string, IMvxValueConverter>();

        public void AddAll(Assembly assembly)
        {
            var types = assembly.GetTypes().Where(t => typeof(IMvxValueConverter).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null);
            foreach (var type in types)
            {
                var name = type.Name.EndsWith("ValueConverter") ? type.Name.Substring(0, type.Name.Length - "ValueConverter".Length)
                         : type.Name.EndsWith("Converter") ? type.Name.Substring(0, type.Name.Length - "Converter".Length) : type.Name;
                _converters[name] = (IMvxValueConverter)Activator.CreateInstance(type);
            }
        }

        public IMvxValueConverter Find(string name)
        {
            IMvxValueConverter converter;
            if (!_converters.TryGetValue(name, out converter))
            {
                // An unknown name throws here, whereas MvvmCross's registry logs the miss and
                // returns null.
                throw new InvalidOperationException("No value converter named " + name);
            }
            return converter;
        }
    }
}
