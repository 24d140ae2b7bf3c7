// Stand-in for MvvmCross 5's navigation helpers (not served here): the navigation serializer that
// writes requests into intents and fragment arguments, saved-state bundles, and the finder of a
// view's view-model type (its typed ViewModel property, else the name XView -> XViewModel).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.Platform.Platform;

namespace MvvmCross.Core.ViewModels
{
    public interface IMvxNavigationSerializer
    {
        IMvxTextSerializer Serializer { get; }
    }

    public class MvxNavigationSerializer : IMvxNavigationSerializer
    {
        public MvxNavigationSerializer(IMvxTextSerializer serializer)
        {
            Serializer = serializer;
        }

        public IMvxTextSerializer Serializer { get; }
    }

    public interface IMvxBundle
    {
        IDictionary<string, string> Data { get; }
    }

    public class MvxBundle : IMvxBundle
    {
        public IDictionary<string, string> Data { get; } = new Dictionary<string, string>();
    }

    public interface IMvxViewModelTypeFinder
    {
        Type FindTypeOrNull(Type candidateViewType);
    }

    public class MvxViewModelTypeFinder : IMvxViewModelTypeFinder
    {
        private readonly Dictionary<string, Type> _viewModelsByName = new Dictionary<string, Type>();

        public MvxViewModelTypeFinder(IEnumerable<Assembly> viewModelAssemblies)
        {
            foreach (var type in viewModelAssemblies.Distinct().SelectMany(a => a.GetTypes()).Where(IsConcreteViewModel))
            {
                _viewModelsByName[type.Name] = type;
            }
        }

        /// <summary>
        /// The candidate is not checked here: MvvmCross returns null for a view type that is
        /// abstract or not an IMvxView, while this stub still reads its ViewModel property and its
        /// name.
        /// </summary>
        public Type FindTypeOrNull(Type candidateViewType)
        {
            var typed = candidateViewType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                                         .Where(p => p.Name == "ViewModel")
                                         .OrderByDescending(p => Depth(p.DeclaringType))
                                         .FirstOrDefault();
            if (typed != null && IsConcreteViewModel(typed.PropertyType))
            {
                return typed.PropertyType;
            }
            Type byName;
            return candidateViewType.Name.EndsWith("View", StringComparison.Ordinal)
                   && _viewModelsByName.TryGetValue(candidateViewType.Name + "Model", out byName) ? byName : null;
        }

        private static bool IsConcreteViewModel(Type type)
        {
            return type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && typeof(IMvxViewModel).IsAssignableFrom(type);
        }

        private static int Depth(Type type)
        {
            var depth = 0;
            for (; type != null; type = type.BaseType)
            {
                depth++;
            }
            return depth;
        }
    }
}
