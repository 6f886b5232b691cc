/*
 * Reads an "Amount" value when the script is initialized. Run returns at once when the script's
 * item has been detached from its layer; otherwise it reads the player's current materia amount.
 */
using Astralia.Controllers;
using Astralia.Gleed2D;
using Astralia.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Toolkit;
using Astralia.Particles;
using Astralia.Scripting;

using Astralia.Weapons;

namespace Astralia.Scripts
{
    public sealed class MateriaAmountCheck : Script
    {
        private float amount;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);

            amount = Item.GetCustomProperty<float>("Amount");
        }

        public override void Run(float elapsedTime)
        {
            // Layer.Remove sets Layer to null, so a removed item is seen here.
            if (Item.Layer == null)
                return;

            Player player = (Player)Item.Gameplay.Player.Controller;
            float playerAmount = player.MateriaAttribute.Amount;
        }
    }
}
