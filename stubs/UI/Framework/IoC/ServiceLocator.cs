// Stand-in for the maker's framework: a service locator. The host registers instances at
// start-up; asking for a type that was not registered throws ResolutionFailedException.
using System;
using System.Collections.Concurrent;

namespace NorveVia.UI.Framework.IoC
{
    public class ResolutionFailedException : Exception
    {
        public ResolutionFailedException(Type type) : base($"No service is registered for {type.FullName}.")
        {
        }
    }

    public static class ServiceLocator
    {
        private static readonly ConcurrentDictionary<Type, object> Services = new();

        public static void RegisterInstance<T>(T instance) where T : class
        {
            Services[typeof(T)] = instance ?? throw new ArgumentNullException(nameof(instance));
        }

        public static T GetService<T>()
        {
            return Services.TryGetValue(typeof(T), out var service) ? (T)service : throw new ResolutionFailedException(typeof(T));
        }
    }
}
