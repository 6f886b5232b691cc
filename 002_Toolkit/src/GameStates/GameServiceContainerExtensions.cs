using System;
using Microsoft.Xna.Framework;

namespace Toolkit.GameStates
{
    public static class GameServiceContainerExtensions
    {
        public static void Add<T>(this GameServiceContainer services, T service) { throw new NotImplementedException(); }
        public static T Get<T>(this GameServiceContainer services) { throw new NotImplementedException(); }
        public static void Remove<T>(this GameServiceContainer services) { throw new NotImplementedException(); }
    }
}
