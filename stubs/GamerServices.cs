// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices (MonoGame has none): the system guide
// with its store. There is no store here, so the game is never bought and stays a trial.
namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        /// <summary>
        /// Whether the system's screen saver may start while the game runs.
        /// </summary>
        public static bool IsScreenSaverEnabled { get; set; }

        /// <summary>
        /// True: the game has not been bought.
        /// </summary>
        public static bool IsTrialMode
        {
            get { return true; }
        }

        /// <summary>
        /// Would show the store's offer of the full game to the player. There is no store, so
        /// nothing is shown and nothing is bought.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }
    }
}
