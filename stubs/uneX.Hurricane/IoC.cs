// Stand-in for the uneX.Hurricane framework, which no package registry serves: only the members
// this library calls.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using uneX.Hurricane.Attributes;

namespace uneX.Hurricane
{
    /// <summary>
    /// Resolves a contract to the loaded class marked [DefaultImplementationOf(Type = typeof(T))].
    /// Transient implementations are created on each call, the other kinds once.
    /// </summary>
    public static class IoC
    {
        private static readonly ConcurrentDictionary<Type, Type> Implementations = new ConcurrentDictionary<Type, Type>();
        private static readonly ConcurrentDictionary<Type, object> Shared = new ConcurrentDictionary<Type, object>();

        public static T Get<T>()
        {
            if (!Implementations.TryGetValue(typeof(T), out var implementation))
            {
                implementation = FindImplementation(typeof(T));
                if (implementation == null)
                    return default(T);
                Implementations[typeof(T)] = implementation;
            }

            var attribute = implementation.GetCustomAttribute<DefaultImplementationOfAttribute>();
            if (attribute.InstanceType == InstanceType.Transient)
                return (T)Activator.CreateInstance(implementation);
            return (T)Shared.GetOrAdd(implementation, Activator.CreateInstance);
        }

        public static T Required<T>()
        {
            var instance = Get<T>();
            if (instance == null)
                throw new InvalidOperationException("No implementation of " + typeof(T).FullName + " is registered.");
            return instance;
        }

        private static Type FindImplementation(Type contract)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(LoadableTypes)
                .FirstOrDefault(type => type.GetCustomAttribute<DefaultImplementationOfAttribute>()?.Type == contract);
        }

        private static Type[] LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(type => type != null).ToArray();
            }
        }
    }
}
