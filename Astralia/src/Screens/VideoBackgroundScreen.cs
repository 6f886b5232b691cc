/*
 * Draws a looping, muted video stretched over the whole viewport and filtered through a
 * post-process chain, as a screen background. The constructor sets up the player, and LoadContent
 * loads the video and builds the effect chain. Update starts playback once the screen is active
 * and advances the effects, and Draw renders the video frame between the component's BeginDraw and
 * Draw calls. ExitScreen stops playback before the base class handles the exit.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;
using System;
using Toolkit;
using Toolkit.GameStates;
using Toolkit.PostProcess;

namespace Astralia.Screens
{
    public class VideoBackgroundScreen : GameScreen
    {
        #region Fields
        readonly VideoPlayer videoPlayer;
        readonly string videoFile;
        Video video;
        PostProcessComponent postProcessComponent;
        #endregion

        #region Initialization
        /// <summary>
        /// Constructor.
        /// </summary>
        public VideoBackgroundScreen(string videoFile)
        {
            // Zero transition times make the background appear and disappear without fading.
            TransitionOnTime = TimeSpan.FromSeconds(0.0);
            TransitionOffTime = TimeSpan.FromSeconds(0.0);
            videoPlayer = new VideoPlayer();
            videoPlayer.IsLooped = true;
            videoPlayer.IsMuted = true;
            this.videoFile = videoFile;
        }

        /// <summary>
        /// Load graphics content for the screen.
        /// </summary>
        public override void LoadContent()
        {
            // Load the video.
            video = ScreenManager.Game.Content.Load<Video>(videoFile);

            // make a foggy 'n wet look.
            postProcessComponent = new PostProcessComponent(ScreenManager.Game);
            // Blurs in two passes, horizontal then vertical. A Dx of one over the width steps one
            // texel sideways with no vertical step, and the second pass does the reverse using the
            // height.
            GaussianBlur gaussian1 = new GaussianBlur(postProcessComponent, "BlurredHorizontally", 0.5f);
            gaussian1.BlurAmount = 1.0f;
            gaussian1.Dx = 1.0f / gaussian1.Width;
            gaussian1.Dy = 0;
            postProcessComponent.AddEffect(gaussian1);

            GaussianBlur gaussian2 = new GaussianBlur(postProcessComponent, "BlurredVertically", 0.5f);
            gaussian2.BlurAmount = 1.0f;
            gaussian2.Dx = 0;
            gaussian2.Dy = 1.0f / gaussian2.Height;
            postProcessComponent.AddEffect(gaussian2);

            // The blurred image is then made monochrome and tinted green, in the order the effects
            // are added.
            var monochrome = new MonochromeEffect(postProcessComponent);
            postProcessComponent.AddEffect(monochrome);

            var tint = new ColorTintEffect(postProcessComponent);
            tint.Color = Color.Green;
            postProcessComponent.AddEffect(tint);
        }

        /// <summary>
        /// Allows the screen to run logic, such as updating the transition position.
        /// Unlike HandleInput, this method is called regardless of whether the screen
        /// is active, hidden, or in the middle of a transition.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Playback starts only from the stopped state and only while the screen is active.
            // Looping keeps it going after that, and ExitScreen returns it to stopped.
            if (videoPlayer.State == MediaState.Stopped)
            {
                if (IsActive)
                {
                    videoPlayer.Play(video);
                }
            }

            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Effects advance every frame, even while the screen is covered or inactive.
            postProcessComponent.Update(elapsedTime);
        }

        public override void ExitScreen()
        {
            videoPlayer.Stop();

            base.ExitScreen();
        }

        /// <summary>
        /// This is called when the screen should draw itself.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Clearing to black keeps the screen black until a video frame is playing.
            ScreenManager.GraphicsDevice.Clear(Color.Black);
            postProcessComponent.BeginDraw();

            SpriteBatch batch = ScreenManager.SpriteBatch;
            batch.Begin();
            
            // its loaded and playing
            if (videoPlayer.State == MediaState.Playing)
            {
                // GetTexture is called only while playing, and the frame is stretched to the
                // viewport whatever the video's aspect ratio.
                batch.Draw(videoPlayer.GetTexture(),
                    new Rectangle(
                        0,
                        0,
                        ScreenManager.GraphicsDevice.Viewport.Width,
                        ScreenManager.GraphicsDevice.Viewport.Height),
                    Color.White);
            }

            batch.End();

            postProcessComponent.Draw((RenderTarget2D)null);
        }
        #endregion
    }
}
