namespace Astralia.Controllers
{
    using Toolkit.GameStates;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Toolkit;
    using Gleed2D;

    /// <summary>
    /// Represents a level controller.
    /// </summary>
    public interface ILevelController
    {
        /// <summary>
        /// Gets the controlled level.
        /// </summary>
        Level Level { get; }

        /// <summary>
        /// Updates the controlled level. This method is called by the XNA game framework.
        /// </summary>
        /// <param name="elapsedTime">The time that elapsed since the last update.</param>
        void Update(float elapsedTime);

        /// <summary>
        /// Handles user input. This method is called by the XNA game framework.
        /// </summary>
        /// <param name="input">The input state provider.</param>
        /// <param name="controllingPlayer">The player index of the controlling player.</param>
        /// <param name="elapsedTime">The time that elapsed since the last update.</param>
        void HandleInput(InputState input, PlayerIndex? controllingPlayer, float elapsedTime);

        /// <summary>
        /// Draws the controlled level. This method is called by the XNA game framework.
        /// </summary>
        /// <param name="spriteBatch">The SpriteBatch to use to draw the controlled level.</param>
        void Draw(SpriteBatch spriteBatch);
    }
}
