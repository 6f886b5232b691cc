/*
 * Initialize collects the marker items once and hides any that are circles, and every later Run
 * removes that cached list from the gameplay markers, so the markers must already be set as custom
 * properties when the script is initialized.
 */
namespace Astralia.Scripts
{
    using System.Collections.Generic;
    using Astralia.Gleed2D;
    using Astralia.Physics;
    using Astralia.Scripting;

    /// <summary>
    /// The opposite of ActivatePoiMarkers: removes the listed PoiMarker0, PoiMarker1, ... items
    /// from the gameplay markers.
    /// </summary>
    public sealed class DeactivatePoiMarkers : Script
    {
        public DeactivatePoiMarkers()
        {
        }

        private List<Item> pois;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);
            this.pois = new List<Item>(16);
            // Indices have to be contiguous, because the loop ends at the first missing name and
            // any marker after a gap is never removed.
            for (int i = 0; true; ++i)
            {
                string elementName = "PoiMarker" + i;
                if (!this.Item.CustomProperties.ContainsKey(elementName))
                {
                    break;
                }

                var marker = item.GetCustomProperty<Item>(elementName);

                // Hide my inner markers
                CircleItem circle = marker as CircleItem;
                if (circle != null)
                {
                    circle.Visible = false;
                }

                this.pois.Add(marker);
            }
        }

        public override void Run(float elapsedTime)
        {
            // While the script's item is in no layer, Run removes nothing.
            if (this.Item.Layer == null)
            {
                return;
            }

            for (int i = 0; i < this.pois.Count; i++)
            {
                Item poi = this.pois[i];
                this.Item.Gameplay.PoiMarkers.Remove(poi);
            }
        }
    }
}
