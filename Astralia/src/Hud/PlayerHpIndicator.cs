/*
 * Draws the player's HP bar in place of its rectangle item. A bar in the rectangle's fill color is
 * overlaid by a green bar scaled to the current HP fraction, with an "HP" legend to its left.
 * Update recomputes that fraction each frame and drives a low-HP alarm cue. Draw uses the fraction
 * from the latest Update.
 */
using Astralia.Attributes;
using Astralia.Controllers;
using Astralia.Gleed2D;
using Astralia.Misc;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Toolkit;

namespace Astralia.Hud
{
    public sealed class PlayerHpIndicator : ItemController
    {
        private SpriteFont font;
        private IGameplay gameplay;
        private RectangleItem hpIndicator;
        private float hpPercentage;

        private Color legendColor;
        private Vector2 legendPosition;
        private string legendString;
        private Cue lowHpAlarmCue;
        private Vector2 origin;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);

            // The item itself is hidden and AlwaysDraw is set, so only this controller's Draw
            // renders the bar.
            Item.Visible = false;
            AlwaysDraw = true;

            gameplay = Item.Layer.Level.Gameplay;

            hpIndicator = (RectangleItem)Item;

            font = gameplay.Content.Load<SpriteFont>(item.GetCustomProperty<string>("Font"));
            legendColor = item.GetCustomProperty<Color>("TextColor");
            legendString = "HP";
            Vector2 legendSize = font.MeasureString(legendString);
            // An origin at half the text height centers the legend vertically on legendPosition.
            origin = new Vector2(0f, (legendSize.Y/2f));
            legendPosition = hpIndicator.Position;
            legendPosition.Y += hpIndicator.Rect.Height/2f;
            // The legend sits at the rectangle's vertical middle, ending 10 px before it. For
            // example, with the bar at x = 100 and text 30 px wide, the legend starts at x = 60.
            legendPosition.X -= (legendSize.X + 10);
        }

        public override void Update(float elapsedTime)
        {
            Player player = (Player)gameplay.Player.Controller;

            // Only the lower bound is clamped, so the fraction can be negative here only before
            // the clamp.
            hpPercentage = player.Hp()/player.FullHp();
            if (hpPercentage < 0f)
                hpPercentage = 0f;

            // Below 20% the alarm starts once. A non-null cue field keeps it from being restarted
            // every frame; back above 20% it is stopped and cleared, so the next fall sounds it.
            if (hpPercentage < .2)
            {
                if (lowHpAlarmCue == null)
                    gameplay.AudioManager.PlayCue("lowHpAlarm", ref lowHpAlarmCue);
            }
            else
            {
                if (lowHpAlarmCue != null)
                    lowHpAlarmCue.Stop(AudioStopOptions.AsAuthored);
                lowHpAlarmCue = null;
            }

            // At zero HP the cue is stopped but the field stays non-null, so the alarm is not
            // restarted while HP remains at zero.
            if (hpPercentage == 0)
            {
                if (lowHpAlarmCue != null)
                    lowHpAlarmCue.Stop(AudioStopOptions.AsAuthored);
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.DrawString(font, legendString, legendPosition, legendColor, 0, origin, 1, SpriteEffects.None, 0);

            Primitives2D.DrawLine(spriteBatch, hpIndicator.Position, hpIndicator.Width, 0, hpIndicator.FillColor,
                                  hpIndicator.Height);
            // The green width is fraction times width. For example, 0.5 of a 200 px bar draws 100
            // px.
            Primitives2D.DrawLine(spriteBatch, hpIndicator.Position, hpPercentage*hpIndicator.Width, 0, Color.Green,
                                  hpIndicator.Height);
        }
    }
}
