/*
 * Base for hidden level items that act as scripts: subclasses supply Run, and RepeatScript is read
 * from the item's properties, defaulting to false.
 */
using Astralia.Controllers;
using Astralia.Gleed2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Astralia.Scripting
{
    public abstract class Script : ItemController
    {
        public bool RepeatScript;
        public abstract void Run(float elapsedTime);

        protected override void Initialize(Item item)
        {
            base.Initialize(item);
            Item.Visible = false;
            RepeatScript = Item.GetCustomProperty<bool>("RepeatScript", false);
        }
    }
}
