/*
 * Sets up and runs the game. The constructor picks a save device, registers the SaveDevice and the
 * Options and Profile loaded from it as services, then creates the graphics device manager from
 * those options, the screen manager and the trial observer. LoadContent then builds the shared
 * services in turn: the audio manager, the prototypes level with preallocated item pools, the
 * particle effects, and the markup text engine with its fonts, images, videos and conditions. Only
 * after all of these are registered does it load the first screens. ApplyGraphicsOptions is
 * public; on any call after the first it applies the changes to the existing device and resizes
 * the screen manager's virtual resolution.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Toolkit;
using EasyStorage;
using Toolkit.GameStates;
using Toolkit.Controls;
using Astralia.Particles;
using Astralia.Gleed2D;
using Astralia.Screens;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace Astralia
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class AstraliaGame : Game
    {
		readonly ScreenManager           screenManager;
		/// <summary>
		/// Created by the first ApplyGraphicsOptions call, from the constructor; it is null until
		/// then, which is how that method tells its first call from later ones.
		/// </summary>
		GraphicsDeviceManager            graphics ;
		SpriteFont                       debugFont;
		ParticleEffectManager            particleEffectManager;
        /// <summary>
        /// Added as a component in the constructor but registered as a service only in LoadContent.
        /// </summary>
        TrialModeObserverComponent       _trial;
        /// <summary>
        /// Shared by the prototypes level and the particle effect manager.
        /// </summary>
        SpriteSheetRuntime.SpriteSheet   spriteSheet;

        public AstraliaGame()
        {
            Window.Title = "Astralia";

            EasyStorageSettings.SetSupportedLanguages(Language.English);

            // The DeviceSelected handler adds the chosen SaveDevice as a service, then Options and
            // Profile loaded from that device, in that order.
            SharedSaveDevice shareSaveDevice = new SharedSaveDevice();
            shareSaveDevice.PromptForDevice();
            shareSaveDevice.DeviceSelected += (s, e) =>
            {
                SaveDevice saveDevice = (SaveDevice)s;
                Services.Add(saveDevice);

                //Load Options
                Options options = new Options();
                options.Load(saveDevice);
                Services.Add(options);

                //Load Profile
                Profile profile = new Profile();
                profile.Load(saveDevice);
                Services.Add(profile);

            };

            // ApplyGraphicsOptions and the IsMouseVisible line below both read Options from the
            // services, and only the handler above adds it, so Options must already be registered
            // when they run.
            shareSaveDevice.Update(null);

            // Runs before screenManager is created; because graphics is still null on this first
            // call, only the creating branch runs and screenManager is not touched.
            ApplyGraphicsOptions();

            screenManager = new ScreenManager(this);
            Components.Add(screenManager);
            // Hidden; the screen manager is drawn through the explicit screenManager.Draw call in
            // Draw instead.
            screenManager.Visible = false;

            IsFixedTimeStep   = true;
            // 166667 ticks of 100 ns is about 16.67 ms, so the fixed step gives roughly 60 updates
            // per second.
            TargetElapsedTime = TimeSpan.FromTicks(166667);

            // The cursor is shown only when the loaded options select mouse and keyboard control.
            IsMouseVisible    = Services.Get<Options>().Data.ControllerMode == ControllerMode.MouseAndKeyboard;

            Components.Add(_trial = new TrialModeObserverComponent(this));

            Content.RootDirectory = "Content";
        }

        public void ApplyGraphicsOptions()
        {
            Options options = Services.Get<Options>();

            // Defaults to 1280x720. In full-screen mode DetectResolution is given the 1280 base
            // width and the display's aspect ratio, and may overwrite both width and height
            // through the ref arguments.
            int width  = 1280;
            int height =  720;

            // If full screen mode is enabled, set the resolution to native.
            if (options.Data.FullScreenToggle)
            {
                float aspect = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.AspectRatio;
                ToolkitUtils.DetectResolution(width, aspect, ref width, ref height);
            }

            // Set the graphics mode.
            if (graphics == null)
            {
                // First call: the manager is only given preferred settings here, with no
                // ApplyChanges.
                graphics = new GraphicsDeviceManager(this)
                {
                    IsFullScreen              = options.Data.FullScreenToggle,
                    PreferredBackBufferWidth  = width,
                    PreferredBackBufferHeight = height
                };
            }
            else
            {
                graphics.PreferredBackBufferWidth  = width;
                graphics.PreferredBackBufferHeight = height;
                graphics.IsFullScreen              = options.Data.FullScreenToggle;
                // On later calls the new settings are pushed to the existing device, then the
                // resulting viewport size is copied into the screen manager's virtual resolution
                // so screen layout follows the new back buffer.
                graphics.ApplyChanges();

                screenManager.VirtualResX = graphics.GraphicsDevice.Viewport.Width;
                screenManager.VirtualResY = graphics.GraphicsDevice.Viewport.Height;
            }
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected sealed override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected sealed override void LoadContent()
        {
            // Set the ScreenManager's ResolutionTransform matrix.
            // NOTE: The ResolutionTransform matrix should be calculated to
            //       match the actual rendering resolution, so we don't need
            //       to apply any additional transformations when we write
            //       to the backbuffer using SpriteBatch. This line is added
            //       simply to make clear that the ScreenManager needs a
            //       ResolutionTransform matrix, even though we won't be using it.
            screenManager.ResolutionTransform = Matrix.Identity;

            // Set VirtualResX and VirtualResY to the same as the BackBuffer's dimensions.
            screenManager.VirtualResX = graphics.GraphicsDevice.Viewport.Width;
            screenManager.VirtualResY = graphics.GraphicsDevice.Viewport.Height;

            // Create an Xact3D audio engine.
            var audioEngine = new Xact3DAudioManager(this,
                                                     "Content\\Audio\\Astralia.xgs",
                                                     "Content\\Audio\\Wave Bank.xwb",
                                                     "Content\\Audio\\Sound Bank.xsb");

            // Registered both as a service for lookup and as a component of the game loop.
            Services.Add(audioEngine);
            Components.Add(audioEngine);

            // Load all sprites.
            spriteSheet = Content.Load<SpriteSheetRuntime.SpriteSheet>("SpriteSheet");

            // Load the prototypes level and initialize it.
            var level = Level.FromFile(Content.RootDirectory + "/Prototypes.xml", Content, spriteSheet);
            // The prototypes level is set as its own prototype source, and Initialize(true) is
            // called only after that link is set.
            level.Prototypes = level;
            level.Initialize(true);

            #region preallocate item pools
            // Each layer flagged IsBullet or Preallocate gets its items preallocated in
            // Misc.ItemPool, with PreallocateCount defaulting to 50. For example, an IsBullet
            // layer with no count gets 50, and one with PreallocateCount 0 or less gets none.
            foreach (var layer in level.Layers)
            {
                if (layer.GetCustomProperty("IsBullet", false) ||
                    layer.GetCustomProperty("Preallocate", false))
                {
                    int count = layer.GetCustomProperty("PreallocateCount", 50);
                    if (count > 0)
                    {
                        Misc.ItemPool.Preallocate(layer, count);
                    }
                }
            }
            #endregion

            Services.Add(level);

            #region initialize particle engine
            // Each effect type is registered with a definition file and a count.
            // MonsterFighterTrail and HumanFighterTrail share fighterTrail.xml, with counts 96 and
            // 32. UnloadContent unregisters these same 17 types, so a type added here needs a
            // matching line there.
            particleEffectManager = new ParticleEffectManager(Content, spriteSheet);
            particleEffectManager.RegisterParticleEffect(ParticleEffectType.MediumSpawn,         "Particles/mediumSpawn.xml",         16);
            particleEffectManager.RegisterParticleEffect(ParticleEffectType.PlayerShipTrail,     "Particles/playerShipTrail.xml",      2);
            particleEffectManager.RegisterParticleEffect(ParticleEffectType.CapitalShipTrail,    "Particles/capitalShipTrail.xml",     8);
            particleEffectManager.RegisterParticleEffect(ParticleEffectType.PlayerShipExplosion, "Particles/playerShipExplosion.xml", 4);
            particleEffectManager.RegisterParticleEffect(ParticleEffectType.RocketTrail,         "Particles/rocketTrail.xml",         64);
            particleEffectManager.RegisterParticleEffect(ParticleEffectType.BulletTrail,         "Particles/bulletTrail.xml",         64);
            particleEffectManager.RegisterParticleEffect(ParticleEffectType.RocketExplosion,     "Particles/rocketExplosion.xml",     6);
            particleEffectManager.RegisterParticleEffect(ParticleEffectType.SmallExplosion,      "Particles/smallExplosion.xml",      6);
            particleEffectManager.RegisterParticleEffect(ParticleEffectType.LargeExplosion,      "Particles/largeExplosion.xml",      6);
            particleEffectManager.RegisterParticleEffect(ParticleEffectType.PlayerFighterTrail,  "Particles/playerFighterTrail.xml",  32);
            particleEffectManager.RegisterParticleEffect(ParticleEffectType.MonsterFighterTrail, "Particles/fighterTrail.xml",       96);
            particleEffectManager.RegisterParticleEffect(ParticleEffectType.MonsterBomberTrail,  "Particles/bomberTrail.xml",        64);
            particleEffectManager.RegisterParticleEffect(ParticleEffectType.MonsterHunterTrail,  "Particles/hunterTrail.xml",        64);
            particleEffectManager.RegisterParticleEffect(ParticleEffectType.HumanFighterTrail,   "Particles/fighterTrail.xml",        32);
            particleEffectManager.RegisterParticleEffect(ParticleEffectType.MineTrail,           "Particles/mineTrail.xml",            8);
            particleEffectManager.RegisterParticleEffect(ParticleEffectType.MineExplosion,       "Particles/mineExplosion.xml",        4);
            particleEffectManager.RegisterParticleEffect(ParticleEffectType.RayContactBurn,      "Particles/rayContactBurn.xml",      16);
            Services.Add(particleEffectManager);
            #endregion

            var fonts    = new Dictionary<string, SpriteFont>();
            var images   = new Dictionary<string, Texture2D>();
            var videos   = new Dictionary<string, Video>();
            var conditions = new Dictionary<string, bool>();

            // The lambdas read the dictionaries at call time, so entries added below are seen by
            // the engine, while a key never added makes the Dictionary indexer throw
            // KeyNotFoundException.
            var markupEngine = new MarkupTextEngine((f) => fonts[f], (n) => images[n], (c) => conditions[c], (v) => videos[v]);

            #region initialize screens
            // Register fonts and images
            fonts.Add("MenuFont",       Content.Load<SpriteFont>("Fonts/MenuFont"));
            fonts.Add("StoryFont",      Content.Load<SpriteFont>("Fonts/StoryFont"));
            fonts.Add("StoryLargeFont", Content.Load<SpriteFont>("Fonts/StoryLargeFont"));
            fonts.Add("HudFont",        Content.Load<SpriteFont>("Fonts/HudFont"));
            fonts.Add("HudSmallFont",   Content.Load<SpriteFont>("Fonts/HudSmallFont"));
            
            images.Add("LogoT",         Content.Load<Texture2D>("LogoT"));
            images.Add("A",             Content.Load<Texture2D>("Textures/MarkupXboxControllerButtonA"));
            images.Add("B",             Content.Load<Texture2D>("Textures/MarkupXboxControllerButtonB"));
            images.Add("X",             Content.Load<Texture2D>("Textures/MarkupXboxControllerButtonX"));
            images.Add("Y",             Content.Load<Texture2D>("Textures/MarkupXboxControllerButtonY"));
            images.Add("LeftStick",     Content.Load<Texture2D>("Textures/MarkupXboxControllerLeftThumbstick"));
            images.Add("RightStick",    Content.Load<Texture2D>("Textures/MarkupXboxControllerRightThumbstick"));
            images.Add("RightTrigger",  Content.Load<Texture2D>("Textures/MarkupXboxControllerRightTrigger"));
            images.Add("LeftTrigger",   Content.Load<Texture2D>("Textures/MarkupXboxControllerLeftTrigger"));
            images.Add("LeftShoulder",  Content.Load<Texture2D>("Textures/MarkupXboxControllerLeftShoulder"));
            images.Add("RightShoulder", Content.Load<Texture2D>("Textures/MarkupXboxControllerRightShoulder"));
            images.Add("DPad",          Content.Load<Texture2D>("Textures/MarkupXboxControllerDPad"));
            images.Add("Start",         Content.Load<Texture2D>("Textures/MarkupXboxControllerStart"));
            images.Add("Materia",       Content.Load<Texture2D>("Textures/MarkupMateria"));
            images.Add("TargetingFov",  Content.Load<Texture2D>("Textures/MarkupTargetingFov"));
            images.Add("Repair",        Content.Load<Texture2D>("Textures/MarkupHudIconRepair"));
            images.Add("BuildDrone",    Content.Load<Texture2D>("Textures/MarkupHudIconBuildDrone"));
            images.Add("RecycleDrone",  Content.Load<Texture2D>("Textures/MarkupHudIconRecycleDrone"));
            images.Add("Stop",          Content.Load<Texture2D>("Textures/MarkupHudIconStop"));

            videos.Add("InstructionsVideo", Content.Load<Video>("Video/InstructionsVideo"));

            // Register conditions
            conditions.Add("IsWindows", true);
            // Condition values are fixed here: IsWindows is always true and IsXbox always false.
            conditions.Add("IsXbox",    false);

            // Disable the screen saver
            Guide.IsScreenSaverEnabled = false;

            // Register MarkupTextEngine instance
            Services.Add(markupEngine);
            Services.Add(_trial);
            #endregion

            // Use LoadingScreen helper to replace all existing screens with
            // new screens we want to add.
            LoadingScreen.Load(screenManager, false, null, new VideoBackgroundScreen("Video/MenuLoop"), new MainMenuScreen());
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected sealed override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected sealed override void Draw(GameTime gameTime)
        {
            // Clears to black, then draws the hidden screen manager before base.Draw draws the
            // other components.
            graphics.GraphicsDevice.Clear(Color.Black);
            
            screenManager.Draw(gameTime);

            base.Draw(gameTime);
        }

        /// <summary>
        /// Called when the game determines it is time to unload the content.
        /// </summary>
        protected override void UnloadContent()
        {
            // Base unloading runs first, then each effect type registered in LoadContent is
            // unregistered.
            base.UnloadContent();

            // Cleanup particle systems.
            particleEffectManager.UnregisterParticleEffect(ParticleEffectType.MediumSpawn);
            particleEffectManager.UnregisterParticleEffect(ParticleEffectType.PlayerShipTrail);
            particleEffectManager.UnregisterParticleEffect(ParticleEffectType.CapitalShipTrail);
            particleEffectManager.UnregisterParticleEffect(ParticleEffectType.PlayerShipExplosion);
            particleEffectManager.UnregisterParticleEffect(ParticleEffectType.RocketTrail);
            particleEffectManager.UnregisterParticleEffect(ParticleEffectType.BulletTrail);
            particleEffectManager.UnregisterParticleEffect(ParticleEffectType.RocketExplosion);
            particleEffectManager.UnregisterParticleEffect(ParticleEffectType.SmallExplosion);
            particleEffectManager.UnregisterParticleEffect(ParticleEffectType.LargeExplosion);
            particleEffectManager.UnregisterParticleEffect(ParticleEffectType.PlayerFighterTrail);
            particleEffectManager.UnregisterParticleEffect(ParticleEffectType.MonsterFighterTrail);
            particleEffectManager.UnregisterParticleEffect(ParticleEffectType.MonsterBomberTrail);
            particleEffectManager.UnregisterParticleEffect(ParticleEffectType.MonsterHunterTrail);
            particleEffectManager.UnregisterParticleEffect(ParticleEffectType.HumanFighterTrail);
            particleEffectManager.UnregisterParticleEffect(ParticleEffectType.MineTrail);
            particleEffectManager.UnregisterParticleEffect(ParticleEffectType.MineExplosion);
            particleEffectManager.UnregisterParticleEffect(ParticleEffectType.RayContactBurn);
        }

    }
}
