/*
 * Keeps an item's current and full hit points from its custom properties and rescales the full
 * amount by a difficulty factor.
 */
#region Using Directives

using Microsoft.Xna.Framework;
using Toolkit;
using Astralia.Gleed2D;

#endregion

namespace Astralia.Attributes
{
    public sealed class HpAttribute
    {
        private readonly float unadjustedFullAmount;
        public float Amount;
        public float FullAmount;

        public HpAttribute(Item item)
        {
            Amount = item.GetCustomProperty<float>("Hp");
            unadjustedFullAmount = FullAmount = item.GetCustomProperty<float>("FullHp", Amount);
        }

        public bool Dead
        {
            get { return Amount <= 0; }
        }

        /// <summary>
        /// Scales the value read at construction, so calls never compound: FullHp 100 at 1.5 gives
        /// 150, and Amount refills to 150.
        /// </summary>
        public void Adjust(float difficulty)
        {
            FullAmount = unadjustedFullAmount * difficulty;
            Amount = FullAmount;
        }
    }
}
