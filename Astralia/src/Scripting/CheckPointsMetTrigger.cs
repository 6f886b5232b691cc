/*
 * Holds the script back until every name in the item's "CheckPoints" property appears among the
 * gameplay's reached checkpoints, then starts it. Until that happens, Update returns early, before
 * base.Update.
 */
using System;
using System.Text.RegularExpressions;

using Astralia.Controllers;
using Astralia.Gleed2D;
using Microsoft.Xna.Framework;
using Toolkit.GameStates;
using Astralia.Misc;

namespace Astralia.Scripting
{
    /// <summary>
    /// Starts executing the script after receiving sufficient checkpoints.
    /// </summary>
    public class CheckPointsMetTrigger : EventEngine
    {
        #region Fields

        private String[] checkPoints;

        #endregion




        #region Initialization

        protected override void Initialize(Item item)
        {
            base.Initialize(item);
            
            // Splits on any run of non-word characters, so "A, B;C" gives A, B and C; a leading
            // separator produces an empty first entry, which must then also be present among the
            // checkpoints.
            checkPoints = Regex.Split(Item.GetCustomProperty<String>("CheckPoints"), @"\W+");
        }

        #endregion


        #region Update

        public override void Update(float elapsedTime)
        {
            if (!Started)
            {
                for (int i = 0; i < checkPoints.Length; ++i)
                {
                    string c = checkPoints[i];
                    // This early return skips base.Update, so the base logic does not run in
                    // frames where a checkpoint is still missing.
                    if (!Item.Gameplay.CheckPoints.Contains(c))
                        return;
                }

                Start();
            }
            base.Update(elapsedTime);
        }

        #endregion
    }
}
