/*
 * Starts its EventEngine once any checkpoint named in its item's "CheckPoints" property appears in
 * Gameplay.CheckPoints, then lets the base class run the scripts in the same update.
 */
using System.Text.RegularExpressions;
using Astralia.Controllers;
using Astralia.Gleed2D;

namespace Astralia.Scripting
{
    public class AnyCheckPointMetTrigger : EventEngine
    {
        private string[] checkPoints;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);
            var cpString = this.Item.GetCustomProperty<string>("CheckPoints");
            // Splits on runs of non-word characters, so "Gate, Bridge;Tower" gives three names;
            // the property must exist, because Regex.Split throws on null.
            checkPoints = Regex.Split(cpString, @"\W+");
        }

        public override void Update(float elapsedTime)
        {
            if (!Started)
            {
                for (var i = 0; i < checkPoints.Length; i++)
                {
                    var checkPoint = checkPoints[i];
                    if (Item.Gameplay.CheckPoints.Contains(checkPoint))
                        Start();
                }
            }
            base.Update(elapsedTime);
        }
    }
}
