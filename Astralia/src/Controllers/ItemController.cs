/*
 * Gives a level item its behaviour: CreateInstance builds a controller from a type name and binds
 * it to the item, which then forwards input and update calls to these virtual hooks that do
 * nothing unless overridden.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Astralia.Gleed2D;
using Toolkit;
using Toolkit.GameStates;
using Astralia.Misc;

namespace Astralia.Controllers
{
    public abstract class ItemController : IItemController, IPoolable
    {
        public bool AlwaysDraw { get; set; }
        public Item Item { get; private set; }

        public virtual void Update(float elapsedTime) { }
        public virtual void HandleInput(InputState input, PlayerIndex? controllingPlayer, float elapsedTime) { }
        public virtual void Draw(SpriteBatch spriteBatch) { }

        public virtual void OnFetch() { }
        public virtual void OnRelease() { }

        protected virtual void Initialize(Item item)
        {
            this.Item = item;
        }

        public override string ToString()
        {
            return base.ToString() + ": " + Item;
        }

        public static IItemController CreateInstance(string type, Item item)
        {
            // Only the part after "Astralia." is stored, so "Scripting.AnyCheckPointMetTrigger"
            // resolves to Astralia.Scripting.AnyCheckPointMetTrigger; lookup throws if no type
            // matches, and the type needs a parameterless constructor and must derive from
            // ItemController or the cast throws.
            var t = Type.GetType("Astralia." + type, true);
            var controller = (ItemController)Activator.CreateInstance(t);
            controller.Initialize(item);
            return controller;
        }
    }
}
