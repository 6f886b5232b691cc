using System;
using Microsoft.Xna.Framework;

namespace Toolkit.GameStates
{
    /// <summary>
    /// Registers and looks up services by their type.
    /// </summary>
    public static class GameServiceContainerExtensions
    {
        public static void Add<T>(this GameServiceContainer services, T service)
        {
            services.AddService(typeof(T), service);
        }

        /// <summary>
        /// The service registered for T, or null when there is none.
        /// </summary>
        public static T Get<T>(this GameServiceContainer services)
        {
            return (T) services.GetService(typeof(T));
        }

        public static void Remove<T>(this GameServiceContainer services)
        {
            services.RemoveService(typeof(T));
        }
    }
}
