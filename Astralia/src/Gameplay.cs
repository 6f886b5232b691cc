/*
 * Runs one play session. LoadContent builds the HUD level, adds a bullets layer to the game level,
 * applies difficulty factors, and sets up camera, sky, audio and optional bloom. Each frame,
 * HandleInput feeds the HUD first and the level only when no HUD panel takes input. Update
 * advances the level with time divided during slow time, and Draw renders sky, level and particles
 * through post-processing, then the HUD on top. Player, camera and the slow-time flag are shared
 * with both levels' controllers through IGameplay.
 */
using System;
using System.Collections.Generic;
using Astralia.Ai;
using Astralia.Attributes;
using Astralia.Controllers;
using Astralia.Gleed2D;
using Astralia.Hud;
using Astralia.Misc;
using Astralia.Particles;
using Astralia.Physics;
using Astralia.Stars;
using EasyStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Toolkit;
using Toolkit.GameStates;
using Toolkit.PostProcess;
using Timer = Toolkit.Timer;

namespace Astralia
{
    public sealed class Gameplay : IGameplay
    {
        /// <summary>
        /// Divides frame time during slow time: a 0.016 frame advances the level by 0.0016.
        /// </summary>
        private const float SlowTimeFactor = 10f;
        /// <summary>
        /// Radius around the player within which NeighboursFilter accepts enemies.
        /// </summary>
        private const float intensityRange = 2000f;

        /// <summary>
        /// Compared with squared distances so no square root is taken: 2000 squared is 4,000,000.
        /// </summary>
        private const float intensityRangeSquared = intensityRange*intensityRange;
        private readonly GameScreen gameScreen;
        private readonly Level level;
        /// <summary>
        /// Set in Draw and reused by DrawLevel's level-controller batch and by both particle
        /// batches.
        /// </summary>
        private Matrix cameraTransform;
        private float currentElapsedTime;
        private bool hideHud;
        private Layer hudCapitalShipBuildingMenu;

        private Item hudSelectionBox0,
                    hudSelectionBox1,
                    hudSelectionBox2,
                    hudSelectionBox3;

        private Item hudTextBox;
        private Layer hudYardBuildingMenu;
        private Item losingConditions;
        private NeighboursFilter neighboursFilter;
        /// <summary>
        /// Scratch copy DrawLevel uses to restore the camera after each layer's parallax scaling.
        /// </summary>
        private Vector2 oldcameraposition = Vector2.Zero;
        private bool pausedForScreenShot;
        private Timer slowTimeTimer;
        private Starfield starfield;
        private Item winningConditions;
        private Item worldFaction;
        public Gameplay(GameScreen gameScreen, Level level)
        {
            this.gameScreen = gameScreen;
            this.level = level;
        }

        /// <summary>
        /// Reports a win once the WinningConditions item has no layer and a loss once
        /// LosingConditions has none; the win check comes first, so both at once counts as won.
        /// </summary>
        public GameState GameState
        {
            get
            {
                if (winningConditions.Layer == null)
                {
                    return GameState.GameWon;
                }
                if (losingConditions.Layer == null)
                {
                    return GameState.GameLost;
                }
                return GameState.GamePlaying;
            }
        }
        #region IGameplay Members

        public PlayerIndex PlayerIndex
        {
            // Value throws when the screen has no controlling player.
            get { return gameScreen.ControllingPlayer.Value; }
        }


        public Rumble Rumble { get; private set; }
        public Layer World { get; private set; }

        public Layer Bullets { get; private set; }
        public List<Item> PoiMarkers { get; private set; }
        public List<string> CheckPoints { get; private set; }
        public Level Hud { get; private set; }
        public ContentManager Content { get; private set; }
        public Options Options { get; private set; }
        public Camera2D Camera { get; private set; }

        public ParticleEffectManager ParticleEffectManager { get; private set; }

        public PostProcessComponent PostProcessComponent { get; private set; }

        public bool IsSlowTime { get; private set; }

        /// <summary>
        /// True while the text box, either building menu or any of the four selection indicators is
        /// showing; HandleInput then keeps input from the level.
        /// </summary>
        public bool HudHasInput
        {
            get
            {
                return
                    hudTextBox.Visible
                    || hudYardBuildingMenu.Visible
                    || hudCapitalShipBuildingMenu.Visible
                    || hudSelectionBox0.Visible
                    || hudSelectionBox1.Visible
                    || hudSelectionBox2.Visible
                    || hudSelectionBox3.Visible;
            }
        }

        public object FocusedHudElement { get; set; }


        public Item Player { get; private set; }

        public SpriteFont DebugFont { get; private set; }

        public Vector2 ScreenToVirtual(ref Vector2 point)
        {
            return gameScreen.ScreenManager.PointToVirtualScreen(ref point);
        }

        public void StopSlowTime()
        {
            AudioManager.PlayCue("SlowTime_OUT");
            // Ends slow time at once, so the next Update does not play SlowTime_OUT again.
            slowTimeTimer.ForceReady();
            IsSlowTime = false;
        }

        /// <summary>
        /// Sets the flag before starting the timer; Update then counts the duration down in
        /// unscaled frame time.
        /// </summary>
        public void StartSlowTime(float duration)
        {
            IsSlowTime = true;
            slowTimeTimer.Start(duration);
            AudioManager.PlayCue("SlowTime_IN");
        }

        /// <summary>
        /// PlayerSlowTimeIndicator reads this to shrink its bar as slow time runs out.
        /// </summary>
        public float SlowTimePercentComplete
        {
            get
            {
                return slowTimeTimer.PercentComplete;
            }
        }
        public Game Game { get; private set; }

        public MarkupTextEngine MarkupTextEngine { get; private set; }

        public Xact3DAudioManager AudioManager { get; private set; }
        /// <summary>
        /// Must run before HandleInput, Update or Draw, since it creates the HUD, camera, timer,
        /// starfield and post-processing they use.
        /// </summary>
        public void LoadContent()
        {
            Game = gameScreen.ScreenManager.Game;
            Content = Game.Content;
            Options = Game.Services.Get<Options>();
            var spriteSheet = Content.Load<SpriteSheetRuntime.SpriteSheet>("SpriteSheet");
            DebugFont = Content.Load<SpriteFont>("Fonts/DebugFont");
            Rumble = new Rumble();
            AudioManager = Game.Services.Get<Xact3DAudioManager>();
            AudioManager.Listener.Forward = Vector3.Forward;
            AudioManager.Listener.Up = Vector3.Up;
            AudioManager.IsMusicOn = Options.Data.MusicToggle;
            MarkupTextEngine = Game.Services.Get<MarkupTextEngine>();
            ParticleEffectManager = Game.Services.Get<ParticleEffectManager>();
            PoiMarkers = new List<Item>(8);
            CheckPoints = new List<string>(8);
            IsSlowTime = false;
            slowTimeTimer = new Timer();
            // The HUD is a separate level loaded from Hud.xml with the same sprite sheet as the
            // game.
            Hud = Level.FromFile(Content.RootDirectory + "/Hud.xml", Content, spriteSheet);
            // Set before Hud.Initialize, because controllers such as PlayerSlowTimeIndicator read
            // Level.Gameplay while initializing.
            Hud.Gameplay = this;
            hudTextBox = Hud.GetItemByName("TextBox");
            // Sound effects pause while the text box shows and resume when it hides.
            hudTextBox.OnItemVisibilityChanged += (visible) =>
            {
                if (visible)
                {
                    AudioManager.PauseEffects();
                }
                else
                {
                    AudioManager.ResumeEffects();
                }
            };
            hudYardBuildingMenu = Hud.GetLayerByName("YardBuildingMenu");
            hudCapitalShipBuildingMenu = Hud.GetLayerByName("CapitalShipBuildingMenu");
            // Each of four HUD layers supplies its selection indicator item through a custom
            // property; these feed HudHasInput.
            hudSelectionBox0 =
                Hud.GetLayerByName("Formations").GetCustomProperty<Item>("SelectionActiveIndicator");
            hudSelectionBox1 =
                Hud.GetLayerByName("DroneWeapons").GetCustomProperty<Item>("SelectionActiveIndicator");
            hudSelectionBox2 =
                Hud.GetLayerByName("Building").GetCustomProperty<Item>("SelectionActiveIndicator");
            hudSelectionBox3 =
                Hud.GetLayerByName("Weapons").GetCustomProperty<Item>("SelectionActiveIndicator");
            // Set before level.Initialize for the same reason as the HUD: level controllers can
            // then reach this object.
            level.Gameplay = this;
            // Bullets get their own layer, appended to the loaded layers, so DrawLevel draws it
            // after them and PoolsCleanUp can release its items.
            Bullets = new Layer
            {
                Name = "Bullets",
                Level = level,
                Visible = true,
            };
            Bullets.CustomProperties.SetCustomProperty("Controller", "Physics.BulletPhysics");
            level.Layers.Add(Bullets);
            World = level.GetLayerByName("World");
            worldFaction = level.GetItemByName("WorldFaction");
            Player = World.GetItemByName("Player");
            var monsterFaction = level.GetItemByName("MonsterFaction");
            var humanFaction = level.GetItemByName("HumanFaction");
            // Easier modes lower the monster factor and raise the human one; Hard leaves both at
            // 1.0, and any other mode sets neither.
            switch (Options.Data.Difficulty)
            {
                case DifficultyMode.Normal:
                    monsterFaction.SetCustomProperty("DifficultyFactor", 0.8f);
                    humanFaction.SetCustomProperty("DifficultyFactor", 1.5f);
                    break;
                case DifficultyMode.Easy:
                    monsterFaction.SetCustomProperty("DifficultyFactor", 0.7f);
                    humanFaction.SetCustomProperty("DifficultyFactor", 3.0f);
                    break;
                case DifficultyMode.Hard:
                    monsterFaction.SetCustomProperty("DifficultyFactor", 1.0f);
                    humanFaction.SetCustomProperty("DifficultyFactor", 1.0f);
                    break;
            }
            // Both levels are initialized only after Gameplay, the Bullets layer and the
            // difficulty factors are in place.
            Hud.Initialize();
            level.Initialize();
            Camera = new Camera2D(gameScreen.ScreenManager.VirtualResX, gameScreen.ScreenManager.VirtualResY)
            {
                Zoom = 0.8f,
            };
            Camera.Position = Player.Position;
            winningConditions = level.GetItemByName("WinningConditions");
            losingConditions = level.GetItemByName("LosingConditions");
            // Moves the cursor onto the player: the world position goes through the camera matrix
            // to screen space, then through ScreenToVirtual, and is truncated to whole pixels.
            if (Options.Data.ControllerMode == ControllerMode.MouseAndKeyboard)
            {
                Matrix cameraTransform = Camera.GetTransformationMatrix();
                Vector2 point = Vector2.Transform(Player.Position, cameraTransform);
                Vector2 virtualPoint = ScreenToVirtual(ref point);
                Mouse.SetPosition((int) virtualPoint.X, (int) virtualPoint.Y);
            }
            // Each sky setting falls back to the given default when the level lacks that property.
            var skyBackgroundColor = level.GetCustomProperty("SkyBackgroundColor", new Color(0, 0, 32));
            var layer1Texture = "Textures/" + level.GetCustomProperty("SkyLayer1Texture", "Clouds2");
            var skyLayer1Color = level.GetCustomProperty("SkyLayer1Color", new Color(0, 0, 255, 40));
            var skyLayer1Scale = level.GetCustomProperty("SkyLayer1Scale", 0.5f);
            var layer2Texture = "Textures/" + level.GetCustomProperty("SkyLayer2Texture", "Clouds");
            var skyLayer2Color = level.GetCustomProperty("SkyLayer2Color", new Color(0, 255, 0, 80));
            var skyLayer2Scale = level.GetCustomProperty("SkyLayer2Scale", 0.4f);
            starfield = new Starfield(Vector2.Zero, gameScreen.ScreenManager.GraphicsDevice, Content, skyBackgroundColor, layer1Texture, skyLayer1Color, skyLayer1Scale, layer2Texture, skyLayer2Color, skyLayer2Scale);
            starfield.LoadContent();
            PostProcessComponent = new PostProcessComponent(Game);
            // Prepares eight shockwave effects against the new post-process component.
            ShockwaveEffect.InitPool(8, PostProcessComponent);
            // Bloom is built as four passes: extract, horizontal blur, vertical blur, combine.
            // Each blur steps one texel along a single axis, 1/Width or 1/Height, so the two
            // one-axis passes together blur both ways.
            if (Options.Data.BloomToggle)
            {
                var preBloom = new BloomExtractEffect(PostProcessComponent, "PreBloom");
                PostProcessComponent.AddEffect(preBloom);
                var blurredHorizontally = new GaussianBlur(PostProcessComponent, "BlurredHorizontally", 0.75f) {BlurAmount = 4};
                blurredHorizontally.Dx = 1f / blurredHorizontally.Width;
                blurredHorizontally.Dy = 0;
                PostProcessComponent.AddEffect(blurredHorizontally);
                var blurredBothWays = new GaussianBlur(PostProcessComponent, "BlurredBothWays", 0.75f) {BlurAmount = 4};
                blurredBothWays.Dx = 0;
                blurredBothWays.Dy = 1f / blurredBothWays.Height;
                PostProcessComponent.AddEffect(blurredBothWays);
                var combined = new BloomCombineEffect(PostProcessComponent) {BloomIntensity = 0.8f};
                PostProcessComponent.AddEffect(combined);
            }
            neighboursFilter = new NeighboursFilter(this);
            // Forces a garbage collection once loading is finished, before the first frame runs.
            GC.Collect();
        }

        public void HandleInput(InputState input, PlayerIndex? controllingPlayer, float elapsedTime)
        {
            // Value throws when controllingPlayer is null.
            Rumble.Update(elapsedTime, controllingPlayer.Value);
            // The HUD sees input first; while a HUD panel takes input the level gets none this
            // frame.
            Hud.HandleInput(input, controllingPlayer, elapsedTime);
            if (HudHasInput) return;
            level.HandleInput(input, controllingPlayer, elapsedTime);
        }

        public void Update(float elapsedTime)
        {

            // The listener follows the player; the cast requires the player's controller to be a
            // RigidBody.
            AudioManager.Listener.Position = new Vector3(Player.Position, 0);
            AudioManager.Listener.Velocity = new Vector3(((RigidBody) Player.Controller).Velocity, 0);
            // The HUD keeps updating even while the text box freezes the rest of the frame.
            Hud.Update(elapsedTime);
            // While the text box is up, the slow-time timer, level, post-processing and camera all
            // stand still.
            if (hudTextBox.Visible)
            {
                return;
            }
            if (IsSlowTime)
            {
                // The timer runs on real frame time, so a slow-time duration is measured in real
                // time, not slowed time.
                slowTimeTimer.Update(elapsedTime);
                if (slowTimeTimer.IsReady)
                {
                    IsSlowTime = false;
                    AudioManager.PlayCue("SlowTime_OUT");
                }
            }
            // Checked again so the frame in which the timer ends already runs at full speed.
            if (IsSlowTime)
            {
                currentElapsedTime = elapsedTime/SlowTimeFactor;
            }
            else
            {
                currentElapsedTime = elapsedTime;
            }
            // Particles always get real time, while the level and post-processing get the scaled
            // time.
            ParticleEffectManager.Update(elapsedTime);
            level.Update(currentElapsedTime);
            PostProcessComponent.Update(currentElapsedTime);
            // The camera follows the player after the level has moved it.
            Camera.Position = Player.Position;
        }

        private void PostProcessingUpdate()
        {
            PostProcessComponent.Update(currentElapsedTime);
        }


        private void UpdateLevel()
        {
            level.Update(currentElapsedTime);
        }

        /// <summary>
        /// Passes the scaled time, whereas Update gives the particle manager real time.
        /// </summary>
        private void UpdateParticleEffects()
        {
            ParticleEffectManager.Update(currentElapsedTime);
        }

        /// <summary>
        /// Hands every item on the World and Bullets layers back to ItemPool.
        /// </summary>
        private void PoolsCleanUp()
        {
            for (int i = 0; i < World.Items.Count; i++)
            {
                Item item = World.Items[i];
                ItemPool.ReleaseItem(item);
            }
            for (int i = 0; i < Bullets.Items.Count; i++)
            {
                Item item = Bullets.Items[i];
                ItemPool.ReleaseItem(item);
            }
        }

        /// <summary>
        /// Starfield, level and particles are drawn between the post-process component's BeginDraw
        /// and Draw, so bloom applies to them; the HUD comes afterwards and is left out of it.
        /// </summary>
        public void Draw(float elapsedTime)
        {
            PostProcessComponent.BeginDraw();
            // The sky offset moves at half the zoom: camera at (1000, 500) with zoom 0.8 gives
            // (400, 200).
            var pos = Vector2.Zero;
            pos.X = Camera.Position.X*(Camera.Zoom/2f);
            pos.Y = Camera.Position.Y*(Camera.Zoom/2f);
            starfield.Draw(ref pos);
            cameraTransform = Camera.GetTransformationMatrix();
            DrawLevel();
            DrawParticles();
            PostProcessComponent.Draw(null);
            if (!hideHud)
            {
                if (hudTextBox.Visible)
                {
                    // Dims the scene behind the text box before the HUD is drawn over it.
                    gameScreen.ScreenManager.FadeBackBufferToBlack(0.5f);
                }
                DrawHud();
            }
        }

        private void DrawParticles()
        {
            SpriteBatch spriteBatch = gameScreen.ScreenManager.SpriteBatch;
            // Two batches, non-premultiplied then additive; each Draw call gets the blend state of
            // the batch it runs in.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null,
                              cameraTransform);
            ParticleEffectManager.Draw(spriteBatch, BlendState.NonPremultiplied);
            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, null, null, null, cameraTransform);
            ParticleEffectManager.Draw(spriteBatch, BlendState.Additive);
            spriteBatch.End();
        }

        /// <summary>
        /// Accepts rigid bodies that are alive, belong to a faction other than the player's and the
        /// world's, and lie within intensityRange of the player.
        /// </summary>
        private class NeighboursFilter : Predicate1<RigidBody>
        {
            private readonly Gameplay gameplay;
            private readonly Player player;
            private readonly IItemController worldFaction;
            /// <summary>
            /// Reused on every call to hold the offset from the player.
            /// </summary>
            private Vector2 tempVector;

            public NeighboursFilter(Gameplay gameplay)
            {
                this.gameplay = gameplay;
                player = (Player) gameplay.Player.Controller;
                worldFaction = this.gameplay.worldFaction.Controller;
            }

            /// <summary>
            /// Bodies lacking faction or hit points, with zero or less hp, or with no faction are
            /// rejected. An enemy 1500 away gives 2,250,000, under 4,000,000, so true; at 2500 it
            /// gives 6,250,000 and fails.
            /// </summary>
            public override bool Invoke(RigidBody n)
            {

                var factionAware = n as IFactionAware;
                var hpAware = n as IHpAware;
                if (factionAware == null || hpAware == null)
                {
                    return false;
                }
                if (hpAware.HpAttribute.Amount <= 0)
                {
                    return false;
                }

                Faction faction = factionAware.FactionAttribute.Faction;
                if (faction != null && faction != player.FactionAttribute.Faction && faction != worldFaction)
                {
                    tempVector.X = n.Item.Position.X - player.Item.Position.X;
                    tempVector.Y = n.Item.Position.Y - player.Item.Position.Y;
                    float dMagSqr = tempVector.LengthSquared();
                    if (dMagSqr < intensityRangeSquared)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// The level controller draws first with the cached transform; layers follow in list order.
        /// </summary>
        private void DrawLevel()
        {
            SpriteBatch spriteBatch = gameScreen.ScreenManager.SpriteBatch;
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null,
                              cameraTransform);
            if (level.Controller != null)
            {
                level.Controller.Draw(spriteBatch);
            }
            spriteBatch.End();
            List<Layer> layers = level.Layers;
            int layercount = layers.Count;
            for (int l = 0; l < layercount; l++)
            {
                Layer layer = layers[l];
                // A layer is drawn only while both the level and the layer itself are visible.
                if (level.Visible && layer.Visible)
                {
                    // Each layer scales the camera position by its scroll speed for parallax:
                    // camera (800, 200) with speed (0.5, 0.5) draws at (400, 100). The real
                    // position is restored afterwards so later layers and Update see it unchanged.
                    oldcameraposition.X = Camera.Position.X;
                    oldcameraposition.Y = Camera.Position.Y;
                    Camera.Position.X *= layer.ScrollSpeed.X;
                    Camera.Position.Y *= layer.ScrollSpeed.Y;
                    Rectangle cameraViewport = Camera.Viewport;
                    // The layer is drawn and culled with the same scaled camera position.
                    spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null,
                                      Camera.GetTransformationMatrix());
                    layer.Draw(spriteBatch, cameraViewport);

                    if (layer.Controller != null)
                    {
                        layer.Controller.Draw(spriteBatch);
                    }
                    spriteBatch.End();
                    Camera.Position.X = oldcameraposition.X;
                    Camera.Position.Y = oldcameraposition.Y;
                }
            }
        }

        /// <summary>
        /// Draws the HUD in screen space with no camera transform, in one batch: each item, then
        /// its controller, then the layer controller, and the HUD level's controller last.
        /// </summary>
        private void DrawHud()
        {
            SpriteBatch spriteBatch = gameScreen.ScreenManager.SpriteBatch;
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null);
            for (int i = 0; i < Hud.Layers.Count; i++)
            {
                Layer layer = Hud.Layers[i];
                if (layer.Visible)
                {
                    for (int j = 0; j < layer.Items.Count; j++)
                    {
                        Item item = layer.Items[j];
                        if (item.Visible)
                        {
                            item.Draw(spriteBatch);
                        }
                        IItemController c = item.Controller;
                        // A hidden item's controller still draws when it sets AlwaysDraw.
                        if (c != null && (item.Visible || c.AlwaysDraw))
                        {
                            c.Draw(spriteBatch);
                        }
                    }

                    if (layer.Controller != null)
                    {
                        layer.Controller.Draw(spriteBatch);
                    }
                }
            }
            if (Hud.Controller != null)
            {
                Hud.Controller.Draw(spriteBatch);
            }
            spriteBatch.End();
        }

        /// <summary>
        /// Stops sound and rumble first, then frees the starfield if it was created, returns pooled
        /// items and stops particles.
        /// </summary>
        public void UnloadContent()
        {
            AudioManager.StopAll();
            Rumble.Stop(PlayerIndex);
            if (starfield != null)
            {
                starfield.UnloadContent();
            }
            PoolsCleanUp();
            ParticleEffectManager.StopAll();
        }
        #endregion
        public class UpdateArgs
        {
            public float Now;
        }
    }
}
