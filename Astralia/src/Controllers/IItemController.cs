namespace Astralia.Controllers
{
    using Toolkit.GameStates;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Misc;
    using Toolkit;
    using Gleed2D;

    /// <summary>
    /// Represents an item controller.
    /// </summary>
    public interface IItemController : IPoolable
    {
        /// <summary>
        /// Gets the controlled item.
        /// </summary>
        Item Item { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this controller is always drawn.
        /// </summary>
        bool AlwaysDraw { get; set; }

        /// <summary>
        /// Updates the controlled object. This method is called by the XNA game framework.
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
        /// Draws the controlled object. This method is called by the XNA game framework.
        /// </summary>
        /// <param name="spriteBatch">The SpriteBatch to use to draw the controlled object.</param>
        void Draw(SpriteBatch spriteBatch);
    }
}
