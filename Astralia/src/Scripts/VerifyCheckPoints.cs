/*
 * A script that checks whether every checkpoint listed in its item's "CheckPoints" property
 * appears in the gameplay's triggered checkpoints.
 */
using System.Text.RegularExpressions;
using Astralia.Scripting;
using Astralia.Gleed2D;

namespace Astralia.Scripts
{
    public sealed class VerifyCheckPoints : Script
    {
        string[] checkPoints;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);            
            // Splits on runs of non-word characters, so "A, B;C" gives A, B and C. A leading
            // separator yields an empty first entry.
            checkPoints = Regex.Split(Item.GetCustomProperty<string>("CheckPoints"), @"\W+");           
        }

        public override void Run(float elapsedTime)
        {
            // An item that is not in a layer skips the check.
            if( Item.Layer == null )
            {
                return;
            }

            for( int i = 0; i < checkPoints.Length; i++ )
            {
                string checkPoint = checkPoints[i];

                // If any check point is not yet triggered, return.
                if (!Item.Gameplay.CheckPoints.Contains(checkPoint))
                {
                    return;
                }
            }           
        }
    }
}
