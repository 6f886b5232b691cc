using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Toolkit
{
    public static class TrialExtensions
    {
        /// <summary>
        /// Offers the full game to the player through the store. The game leaves trial mode only
        /// once the store reports the purchase.
        /// </summary>
        public static void PurchaseContent(this PlayerIndex playerIndex)
        {
            Guide.ShowMarketplace(playerIndex);
        }
    }
}
