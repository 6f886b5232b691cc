using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Astralia.Gleed2D;
using Toolkit.GameStates;
using System;

namespace Astralia.Controllers
{
    /// <summary>
    /// Receives Level Update, Input Handling and Draw callbacks.
    /// </summary>
    public class LevelController : ILevelController
    {
        #region Properties
        /// <summary>
        /// The Level to which this instance is attached.
        /// </summary>
        public Level Level { get; private set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Level.Update pass-through hook.
        /// </summary>
        public virtual void Update(float elapsedTime)
        {
        }

        /// <summary>
        /// Level.HandleInput pass-through hook.
        /// </summary>
        public virtual void HandleInput(InputState input, PlayerIndex? controllingPlayer, float elapsedTime)
        {
        }

        /// <summary>
        /// Level.Draw pass-through hook.
        /// </summary>
        public virtual void Draw(SpriteBatch spriteBatch)
        {
        }

        /// <summary>
        /// Loads a new instance of LevelController from given typeName.
        /// </summary>
        public static ILevelController CreateInstance(string type, Level level)
        {
            // Prepends "Astralia.", so the type is looked up as e.g. "Astralia.Hud.HudController"
            // from "Hud.HudController", and it throws if that type is missing.
            Type t = Type.GetType("Astralia." + type, true);
            // The type must be a LevelController with a public parameterless constructor, or the
            // cast or creation throws.
            LevelController controller = (LevelController)Activator.CreateInstance(t);
            controller.Initialize(level);
            return controller;
        }
        #endregion

        #region Lifetime Methods
        /// <summary>
        /// Called immediately after a new instance of a controller is loaded.
        /// </summary>
        protected virtual void Initialize(Level level)
        {
            Level = level;
        }
        #endregion

        #region Object Methods
        /// <inheritdoc />
        public override string ToString()
        {
            // Includes the attached level for debugging output.
            return base.ToString() + ": " + Level;
        }
        #endregion
    }
}
