using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Toolkit.GameStates
{
    /// <summary>
    /// Keeps the stack of screens, updates them top-down, routes input to the top screen that
    /// has the focus and draws them bottom-up. It also holds what the screens share: the sprite
    /// batch, the menu font and the virtual resolution.
    /// </summary>
    public class ScreenManager : DrawableGameComponent
    {
        private readonly List<GameScreen> screens = new List<GameScreen>();
        private readonly List<GameScreen> screensToUpdate = new List<GameScreen>();
        private readonly InputState input = new InputState();
        private Texture2D blankTexture;
        private bool isInitialized;

        public ScreenManager(Game game)
            : base(game)
        {
            ResolutionTransform = Matrix.Identity;
        }

        public SpriteBatch SpriteBatch { get; private set; }

        public SpriteFont Font { get; private set; }

        /// <summary>
        /// Maps the virtual resolution to screen pixels.
        /// </summary>
        public Matrix ResolutionTransform { get; set; }

        public int VirtualResX { get; set; }

        public int VirtualResY { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            isInitialized = true;
        }

        protected override void LoadContent()
        {
            SpriteBatch = new SpriteBatch(GraphicsDevice);
            Font = Game.Content.Load<SpriteFont>("Fonts/MenuFont");
            blankTexture = new Texture2D(GraphicsDevice, 1, 1);
            blankTexture.SetData(new[] { Color.White });

            foreach (GameScreen screen in screens)
            {
                screen.LoadContent();
            }
        }

        protected override void UnloadContent()
        {
            foreach (GameScreen screen in screens)
            {
                screen.UnloadContent();
            }
        }

        public override void Update(GameTime gameTime)
        {
            input.Update();
            Update(gameTime, input);
        }

        /// <summary>
        /// Updates every screen from the top down with the given input. Only the first screen
        /// that is on or transitioning on gets the input, and every screen below one that is not
        /// a popup is told it is covered. Screens added meanwhile wait for the next frame.
        /// </summary>
        public void Update(GameTime gameTime, InputState inputState)
        {
            screensToUpdate.Clear();
            screensToUpdate.AddRange(screens);

            bool otherScreenHasFocus = false;
            bool coveredByOtherScreen = false;
            while (screensToUpdate.Count > 0)
            {
                GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];
                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                if (screen.ScreenState == ScreenState.TransitionOn || screen.ScreenState == ScreenState.Active)
                {
                    if (!otherScreenHasFocus)
                    {
                        screen.HandleInput(inputState, gameTime);
                        otherScreenHasFocus = true;
                    }
                    if (!screen.IsPopup)
                    {
                        coveredByOtherScreen = true;
                    }
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            for (int i = 0; i < screens.Count; i++)
            {
                if (screens[i].ScreenState != ScreenState.Hidden)
                {
                    screens[i].Draw(gameTime);
                }
            }
        }

        /// <summary>
        /// Puts a screen on top and loads its content. A screen that exited before may be added
        /// again; one that is still transitioning off comes back instead.
        /// </summary>
        public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer)
        {
            screen.ControllingPlayer = controllingPlayer;
            screen.ScreenManager = this;
            screen.IsExiting = false;
            if (screens.Contains(screen))
            {
                return;
            }

            screen.ScreenState = ScreenState.TransitionOn;
            screen.TransitionPosition = 1;
            if (isInitialized)
            {
                screen.LoadContent();
            }
            screens.Add(screen);
        }

        /// <summary>
        /// Takes a screen off at once, without a transition. Safe during an update and a no-op for
        /// a screen that is not there.
        /// </summary>
        public void RemoveScreen(GameScreen screen)
        {
            if (!screens.Remove(screen))
            {
                return;
            }
            screensToUpdate.Remove(screen);
            if (isInitialized)
            {
                screen.UnloadContent();
            }
        }

        public GameScreen[] GetScreens()
        {
            return screens.ToArray();
        }

        /// <summary>
        /// Draws black over the whole screen with the given opacity, from 0 to 1.
        /// </summary>
        public void FadeBackBufferToBlack(float alpha)
        {
            Viewport viewport = GraphicsDevice.Viewport;
            SpriteBatch.Begin();
            SpriteBatch.Draw(blankTexture, new Rectangle(0, 0, viewport.Width, viewport.Height), Color.Black * alpha);
            SpriteBatch.End();
        }

        /// <summary>
        /// Converts a point in screen pixels, such as the mouse position, to the virtual
        /// resolution.
        /// </summary>
        public Vector2 PointToVirtualScreen(ref Vector2 point)
        {
            return Vector2.Transform(point, Matrix.Invert(ResolutionTransform));
        }
    }
}
