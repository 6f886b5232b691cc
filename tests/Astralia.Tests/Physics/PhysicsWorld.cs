using System;
using System.Collections.Generic;
using System.Reflection;
using Astralia.Gleed2D;
using Microsoft.Xna.Framework;
using SpriteSheetRuntime;

namespace Astralia.Tests.Physics
{
    /// <summary>
    /// A level built in code with the game's "World" and "Bullets" layers and their physics
    /// controllers; items name their controllers through custom properties, as level data does.
    /// </summary>
    internal sealed class PhysicsWorld
    {
        public const string RecordingBodyController = "Tests.Physics.RecordingBody, Astralia.Tests";

        public readonly Level Level = new Level();
        public readonly Layer World = NewLayer("World", "Physics.WorldPhysics");
        public readonly Layer Bullets = NewLayer("Bullets", "Physics.BulletPhysics");

        public PhysicsWorld()
        {
            Level.SpriteSheet = new SpriteSheet(null, new Dictionary<string, int> { { "Pixel", 0 } },
                                                new List<Rectangle> { new Rectangle(0, 0, 1, 1) });
            Level.Layers.Add(World);
            Level.Layers.Add(Bullets);
            var gameplay = DispatchProxy.Create<IGameplay, GameplayLayers>();
            ((GameplayLayers) (object) gameplay).World = World;
            Level.Gameplay = gameplay;
        }

        private static Layer NewLayer(string name, string controller)
        {
            var layer = new Layer { Name = name, Visible = true };
            layer.CustomProperties.SetCustomProperty("Controller", controller);
            return layer;
        }

        /// <summary>
        /// Adds a textured item, as the game's bodies are, drawn with a square sprite of the given
        /// side; its radius is 0.45 times the side, as TextureItem makes it. Properties come in
        /// name, value pairs.
        /// </summary>
        public TextureItem AddCircle(Layer layer, float x, float y, int side, params object[] properties)
        {
            var item = new TextureItem { Name = "Circle" + layer.Items.Count, Position = new Vector2(x, y), asset_name = "Pixel", Scale = new Vector2(side, side) };
            item.CustomProperties.SetCustomProperty("Controller", RecordingBodyController);
            for (int i = 0; i < properties.Length; i += 2)
                item.CustomProperties.SetCustomProperty((string) properties[i], properties[i + 1]);
            layer.Items.Add(item);
            return item;
        }

        public PathItem AddWall(params Vector2[] points)
        {
            var item = new PathItem { Name = "Wall" + World.Items.Count, WorldPoints = points, LocalPoints = points };
            item.CustomProperties.SetCustomProperty("Controller", "Physics.WallBody");
            World.Items.Add(item);
            return item;
        }

        public void Start()
        {
            Level.Initialize();
        }

        public void Step(float elapsedTime)
        {
            Level.Update(elapsedTime);
        }

        /// <summary>
        /// The gameplay as physics and trails see it: only its World layer and particle manager.
        /// </summary>
        public class GameplayLayers : DispatchProxy
        {
            public Layer World;
            public Astralia.Particles.ParticleEffectManager ParticleEffectManager;

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                if (targetMethod.Name == "get_World")
                    return World;
                if (targetMethod.Name == "get_ParticleEffectManager")
                    return ParticleEffectManager;
                throw new NotSupportedException(targetMethod.Name);
            }
        }
    }
}
