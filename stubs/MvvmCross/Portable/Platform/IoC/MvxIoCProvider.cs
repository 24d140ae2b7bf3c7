// Stand-in for MvvmCross 5's IoC container (not served here), written from this project's calls:
// types, singletons, lazy singletons and construction with constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MvvmCross.Platform.IoC
{
    public class MvxIoCProvider
    {
        private static MvxIoCProvider _instance = new MvxIoCProvider();

        private readonly object _lock = new object();
        private readonly Dictionary<Type, Func<object>> _resolvers = new Dictionary<Type, Func<object>>();

        public static MvxIoCProvider Instance => _instance;

        /// <summary>Starts an empty container, as a new start of the app does.</summary>
        public static MvxIoCProvider Initialize()
        {
            // A call here always throws away every registration and starts an empty container,
            // unlike MvvmCross 5, whose Initialize hands back the existing container if one is
            // already set up.
            _instance = new MvxIoCProvider();
            return _instance;
        }

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            object resolved;
            if (!TryResolve(type, out resolved))
            {
                throw new MvxIoCResolveException("Failed to resolve type " + type.FullName);
            }
            return resolved;
        }

        public bool TryResolve<T>(out T resolved) where T : class
        {
            object value;
            var result = TryResolve(typeof(T), out value);
            resolved = (T)value;
            return result;
        }

        public bool TryResolve(Type type, out object resolved)
        {
            Func<object> resolver;
            lock (_lock)
            {
                _resolvers.TryGetValue(type, out resolver);
            }
            resolved = resolver?.Invoke();
            return resolver != null;
        }

        public void RegisterType(Type interfaceType, Type implementationType)
        {
            Register(interfaceType, () => IocConstruct(implementationType));
        }

        public void RegisterSingleton(Type interfaceType, object instance)
        {
            Register(interfaceType, () => instance);
        }

        public void RegisterLazySingleton(Type interfaceType, Func<object> constructor)
        {
            var lazy = new Lazy<object>(constructor, true);
            Register(interfaceType, () => lazy.Value);
        }

        /// <summary>
        /// Builds the type through its public constructor with the most parameters that the
        /// container can all resolve.
        /// </summary>
        public object IocConstruct(Type type)
        {
            var constructors = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                                   .OrderByDescending(c => c.GetParameters().Length);
            foreach (var constructor in constructors)
            {
                var parameters = constructor.GetParameters();
                var arguments = new object[parameters.Length];
                var complete = true;
                for (var i = 0; i < parameters.Length && complete; i++)
                {
                    object argument;
                    if (TryResolve(parameters[i].ParameterType, out argument))
                    {
                        arguments[i] = argument;
                    }
                    else if (parameters[i].HasDefaultValue)
                    {
                        arguments[i] = parameters[i].DefaultValue;
                    }
                    else
                    {
                        complete = false;
                    }
                }

                if (complete)
                {
                    try
                    {
                        return constructor.Invoke(arguments);
                    }
                    catch (TargetInvocationException e)
                    {
                        throw e.InnerException;
                    }
                }
            }

            throw new MvxIoCResolveException("Failed to construct type " + type.FullName + ": no constructor whose parameters all resolve");
        }

        private void Register(Type interfaceType, Func<object> resolver)
        {
            lock (_lock)
            {
                _resolvers[interfaceType] = resolver;
            }
        }
    }

    public class MvxIoCResolveException : Exception
    {
        public MvxIoCResolveException(string message) : base(message)
        {
        }
    }
}
