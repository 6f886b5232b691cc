/*
 * Script that, on each run while its item still has a layer, adds the name read from its
 * CheckPoint property to the gameplay's CheckPoints collection.
 */
#region Using Directives

using Microsoft.Xna.Framework;
using Astralia.Ai;
using Astralia.Gleed2D;
using Astralia.Scripting;
using Toolkit;

#endregion

namespace Astralia.Scripts
{
    public sealed class AddCheckPoint : Script
    {
        // Item Attributes
        string checkPoint;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);
            checkPoint = Item.GetCustomProperty<string>("CheckPoint");
        }

        public override void Run(float elapsedTime)
        {
            if (Item.Layer == null) return;
            Item.Gameplay.CheckPoints.Add(checkPoint);
        }

    }
}
