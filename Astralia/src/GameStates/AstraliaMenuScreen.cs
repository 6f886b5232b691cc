using Microsoft.Xna.Framework;
using Toolkit.GameStates;

namespace Astralia.GameStates
{
    /// <summary>
    /// Base of the game's menus: the title is drawn in white over a green shadow, the colours
    /// of the menu entries, and the entries stand in one column in the lower right corner, as
    /// on the story and text screens.
    /// </summary>
    public abstract class AstraliaMenuScreen : MenuScreen
    {
        protected AstraliaMenuScreen(string menuTitle)
            : base(menuTitle)
        {
        }

        protected override void DrawTitle(GameTime gameTime)
        {
            DrawTitle(new Color(0, 230, 57), new Vector2(3, 3));
            DrawTitle(Color.White, Vector2.Zero);
        }

        protected override void UpdateMenuEntryLocations()
        {
            var position = new Vector2(1000, 660);
            foreach (MenuEntry entry in menuEntries)
            {
                entry.Position = position;
                position.Y += entry.GetHeight(this);
            }
        }
    }
}
