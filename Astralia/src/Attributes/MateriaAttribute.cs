/*
 * Holds an item's Materia custom property, read once as a float.
 */
using Astralia.Gleed2D;

namespace Astralia.Attributes
{
    public sealed class MateriaAttribute
    {
        public float Amount;

        public MateriaAttribute(Item item)
        {
            Amount = item.GetCustomProperty<float>("Materia");
        }
    }
}
