using System;
using Microsoft.Xna.Framework;

namespace Toolkit.PostProcess
{
    public class ShockwaveEffect : PostProcessEffect
    {
        public static void InitPool(int count, PostProcessComponent component) { throw new NotImplementedException(); }
        public static Pool<ShockwaveEffect> Pool;
        public Vector2 Position { get; set; }
        public float Duration { get; set; }
        public void Start() { throw new NotImplementedException(); }
    }

    public class Pool<T>
    {
        public T Fetch() { throw new NotImplementedException(); }
        public void Release(T item) { throw new NotImplementedException(); }
    }
}
