/*
 * Loads every font and texture listed here through a fresh ContentManager rooted at Content, using
 * the services of the game that GameThread.Run provides. A font counts as loaded when it measures
 * a nonempty string as wider than zero. A texture counts as loaded when its width is above zero.
 * Each assertion carries the asset name, so a failure names the asset that did not load.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Astralia.Tests.Content
{
    public class ContentTests
    {
        /// <summary>
        /// Asset names below Content, without extension, in the form ContentManager.Load takes
        /// them.
        /// </summary>
        private static readonly string[] FontNames =
        {
            "Fonts/MenuFont", "Fonts/StoryFont", "Fonts/StoryLargeFont", "Fonts/HudFont", "Fonts/HudSmallFont", "Fonts/DebugFont",
        };

        // AstraliaGame's markup images, the menu art, the level select icons and the sky defaults.
        private static readonly string[] TextureNames =
        {
            "title", "LogoT",
            "Textures/MarkupXboxControllerButtonA", "Textures/MarkupXboxControllerButtonB",
            "Textures/MarkupXboxControllerButtonX", "Textures/MarkupXboxControllerButtonY",
            "Textures/MarkupXboxControllerLeftThumbstick", "Textures/MarkupXboxControllerRightThumbstick",
            "Textures/MarkupXboxControllerRightTrigger", "Textures/MarkupXboxControllerLeftTrigger",
            "Textures/MarkupXboxControllerLeftShoulder", "Textures/MarkupXboxControllerRightShoulder",
            "Textures/MarkupXboxControllerDPad", "Textures/MarkupXboxControllerStart",
            "Textures/MarkupMateria", "Textures/MarkupTargetingFov",
            "Textures/MarkupHudIconRepair", "Textures/MarkupHudIconBuildDrone",
            "Textures/MarkupHudIconRecycleDrone", "Textures/MarkupHudIconStop",
            "Textures/HudIconNextLevel", "Textures/HudIconLockedLevel", "Textures/HudIconCompletetedLevel",
            "Textures/Clouds", "Textures/Clouds2",
        };

        // The gamepad buttons a HUD selection can name as its ButtonShortcut.
        private static readonly string[] ShortcutButtons =
        {
            "A", "B", "X", "Y", "Back", "Start", "BigButton", "LeftShoulder", "RightShoulder", "LeftTrigger",
            "RightTrigger", "LeftStick", "RightStick", "DPadUp", "DPadDown", "DPadLeft", "DPadRight",
        };

        [Fact]
        public void EveryFontAndTextureTheCodeNamesLoads()
        {
            GameThread.Run(game =>
            {
                var content = new ContentManager(game.Services, "Content");
                foreach (string name in FontNames)
                {
                    Assert.True(content.Load<SpriteFont>(name).MeasureString("Astralia").X > 0, name);
                }
                // Each shortcut button adds a Button-prefixed texture name. Some of these, such as
                // ButtonA, are already in the list.
                var textureNames = new List<string>(TextureNames);
                foreach (string button in ShortcutButtons)
                {
                    textureNames.Add("Textures/MarkupXboxControllerButton" + button);
                }
                foreach (string name in textureNames)
                {
                    Assert.True(content.Load<Texture2D>(name).Width > 0, name);
                }
                // Reached only after every load succeeded; releases all the assets this manager
                // loaded.
                content.Unload();
            });
        }
    }
}
