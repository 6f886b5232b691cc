/*
 * Holds a mutable materia amount, seeded once from the item's MateriaCost property; callers change
 * Amount directly.
 */
using Astralia.Gleed2D;
using Astralia.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Astralia.Attributes
{
    #region Materia Cost Attribute

    public sealed class MateriaCostAttribute
    {
        public float Amount;

        public MateriaCostAttribute(Item item)
        {
            Amount = item.GetCustomProperty<float>("MateriaCost");
        }
    }

    #endregion
}
