/*
 * Hands a path to an item that can follow paths. Initialize hides the path item, and Run gives the
 * follower's FollowPathBehavior its own list of the path's world points along with the loop flag.
 */
using Astralia.Ai;
using Astralia.Controllers;
using Astralia.Gleed2D;
using Astralia.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Toolkit;
using Astralia.Particles;
using Astralia.Scripting;

using System.Collections.Generic;
using Astralia.Steering;

namespace Astralia.Scripts
{
    public sealed class ActivateItemPath : Script
    {
        private bool loop;
        private PathItem path;
        private Item pathAwareItem;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);
            pathAwareItem = Item.GetCustomProperty<Item>("Item");
            path = Item.GetCustomProperty<PathItem>("Path");
            // Hidden so the path only serves as data and is never drawn.
            path.Visible = false;
            
            loop = Item.GetCustomProperty<bool>("Loop");
        }

        public override void Run(float elapsedTime)
        {
            // Copy the path for the pathAwareItem to follow
            FollowPathBehavior followPathBehavior = ((IFollowPathAware)pathAwareItem.Controller).FollowPathBehavior;
            // Builds a new list, so the follower's list and the path's WorldPoints are not the
            // same list object.
            followPathBehavior.Path = new List<Vector2>(path.WorldPoints);
            followPathBehavior.Loop = loop;
        }
    }
}
