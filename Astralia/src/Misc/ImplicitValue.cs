/*
 * Wraps one object so it can be assigned straight to a string, float, int, Item or CircleItem. The
 * numeric conversions parse text first and unbox otherwise, and the rest cast.
 */
using System.Globalization;
using Astralia.Gleed2D;
using Astralia.Physics;

namespace Astralia.Misc
{
    /// <summary>
    /// Implicit value used as generic values. Used for the SpawnController properties.
    /// </summary>
    public struct ImplicitValue
    {
        private readonly object value;

        public ImplicitValue(object value)
        {
            this.value = value;
        }

        public static implicit operator string(ImplicitValue p)
        {
            return (string) p.value;
        }

        public static implicit operator float(ImplicitValue p)
        {
            if (p.value is string)
                return float.Parse(p.value.ToString(), CultureInfo.InvariantCulture);

            // Unboxing needs the stored object to be exactly a float; a boxed int or double throws
            // InvalidCastException.
            return (float) p.value;
        }

        public static implicit operator int(ImplicitValue p)
        {
            if (p.value is string)
                return int.Parse(p.value.ToString());

            return (int) p.value;
        }

        public static implicit operator Item(ImplicitValue p)
        {
            return (Item) p.value;
        }

        public static implicit operator CircleItem(ImplicitValue p)
        {
            return (CircleItem) p.value;
        }
    }
}
