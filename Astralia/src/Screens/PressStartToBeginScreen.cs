#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;
using Toolkit.GameStates;
using EasyStorage;
using Toolkit;
using Astralia.GameStates;
#endregion

namespace Astralia.Screens
{
    public class PressStartToBeginScreen : MenuScreen
    {
        Texture2D titleTexture;

        public PressStartToBeginScreen()
            : base("")
        {
            // Zero transition times make this screen appear and vanish at once.
            TransitionOnTime = TimeSpan.FromSeconds(0.0);
            TransitionOffTime = TimeSpan.FromSeconds(0.0);

            // Create our menu entries.
            AstraliaMenuEntry startGameMenuEntry = new AstraliaMenuEntry("Press A or [Enter] to start");

            // Hook up menu event handlers.
            startGameMenuEntry.Selected += StartMenuEntrySelected;
            
            // Add entries to the menu.
            MenuEntries.Add(startGameMenuEntry);
        }


        public override void LoadContent()
        {
            titleTexture = ScreenManager.Game.Content.Load<Texture2D>("title");
        }
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            ScreenManager.SpriteBatch.Begin();
            ScreenManager.SpriteBatch.Draw(titleTexture, new Vector2(ScreenManager.GraphicsDevice.Viewport.Width / 2f - (titleTexture.Width / 2f), 120), Color.White);
            ScreenManager.SpriteBatch.End();
        }

        /// <summary>
        /// Left empty so cancelling on the title screen does nothing.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
        }

        private void StartMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            //Here, we need our save device, and the menus cannot do it alone. Let's add a component, grab the saved stuff, and continue on...
            EasyStorageSettings.SetSupportedLanguages(new EasyStorage.Language[] { Language.English });

            SharedSaveDevice sharedSaveDevice = new SharedSaveDevice();
            ScreenManager.Game.Components.Add(sharedSaveDevice);
            sharedSaveDevice.DeviceSelectorCanceled += (s, e1) =>
            {
                // Force makes the device prompt reappear instead of letting the player go on with
                // no save device.
                e1.Response = SaveDeviceEventResponse.Force;
            };
            sharedSaveDevice.DeviceDisconnected += (s, e2) =>
            {
                e2.Response = SaveDeviceEventResponse.Force;
            };
            // DeviceSelected is hooked after the prompt starts. This works because the prompt does
            // not finish within this call. The handler unhooks itself, so a device chosen again
            // after a disconnect does not reload the menus over a running game.
            sharedSaveDevice.PromptForDevice();

            EventHandler selected = null;
            sharedSaveDevice.DeviceSelected += selected = (s, e3) =>
            {
                sharedSaveDevice.DeviceSelected -= selected;
                var ssd = (SaveDevice)s;
                // Old services are removed before the new ones are added, so choosing a device a
                // second time replaces them instead of adding duplicates.
                ScreenManager.Game.Services.Remove<SaveDevice>();
                ScreenManager.Game.Services.Add<SaveDevice>(ssd);
                
                //load options
                ScreenManager.Game.Services.Remove<Options>();
                {
                    Options newOptions = new Options();
                    // Options and profile are read from the selected device before the main menu
                    // loads, since MainMenuScreen reads Options in LoadContent.
                    newOptions.Load(ssd);
                    ScreenManager.Game.Services.Add<Options>(newOptions);
                }
                
                //load profile
                ScreenManager.Game.Services.Remove<Profile>();
                {
                    var profile = new Profile();
                    profile.Load(ssd);
                    ScreenManager.Game.Services.Add<Profile>(profile);
                }
                LoadingScreen.Load(ScreenManager, false, e.PlayerIndex, new VideoBackgroundScreen("Video/MenuLoop"),
                                   new MainMenuScreen());
            };

        }

        #region Overridden Methods

        /// <summary>
        /// Updates the menu entry locations. Originally hidden in the base class, this is overridden 
        /// to perform some specific layout for the menu entries for this screen.
        /// </summary>
        protected override void UpdateMenuEntryLocations()
        {
            // Squaring the transition position eases the entries. They slide left by up to 256
            // pixels while appearing and right by up to 512 while leaving.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            Vector2 position = new Vector2(0f, 250f);

            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                // Each entry is centred horizontally.
                position.X = ScreenManager.GraphicsDevice.Viewport.Width / 2 -
                    menuEntry.GetWidth(this) / 2;
                if (ScreenState == ScreenState.TransitionOn)
                    position.X -= transitionOffset * 256;
                else
                    position.X += transitionOffset * 512;

                menuEntry.Position = position;
                position.Y += menuEntry.GetHeight(this);
            }
        }
        #endregion
    }
}
