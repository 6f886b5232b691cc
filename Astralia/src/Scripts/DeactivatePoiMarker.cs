/*
 * Script that hides the circle named by its PoiMarker property at initialization and, when run,
 * removes that circle from the gameplay's PoiMarkers collection.
 */
#region Using Directives

using Astralia.Gleed2D;
using Astralia.Scripting;
using Toolkit;

#endregion

namespace Astralia.Scripts
{
    public sealed class DeactivatePoiMarker : Script
    {
        // Item Attributes
        private CircleItem poi;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);
            poi = Item.GetCustomProperty<CircleItem>("PoiMarker");
            poi.Visible = false;
        }

        public override void Run(float elapsedTime)
        {
            Item.Gameplay.PoiMarkers.Remove(poi);
        }
    }
}
