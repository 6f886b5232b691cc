/*
 * Registers one point-of-interest marker with the gameplay when the script runs, and hides the
 * marker in the level if it is a circle item.
 */
namespace Astralia.Scripts
{
    using Astralia.Gleed2D;
    using Astralia.Physics;
    using Astralia.Scripting;

    public sealed class ActivatePoiMarker : Script
    {
        private Item poi;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);

            this.poi = item.GetCustomProperty<Item>("PoiMarker");

            // Hide my inner markers
            CircleItem circle = poi as CircleItem;
            if (circle != null)
            {
                circle.Visible = false;
            }
        }

        public override void Run(float elapsedTime)
        {
            // Nothing is registered while the script item is in no layer.
            if (this.Item.Layer == null)
            {
                return;
            }

            this.Item.Gameplay.PoiMarkers.Add(this.poi);
        }
    }
}
