/*
 * Shows the time left on a TimedTrigger as "Time Left: m:s" inside a rectangle item. It hides
 * itself when the trigger's timer finishes, when the trigger's item becomes inactive, or when
 * TimedTrigger is set to null.
 */
using System;
using System.Linq;
using System.Text;
using Astralia.Controllers;
using Astralia.Gleed2D;
using Astralia.Scripting;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Toolkit;

namespace Astralia.Hud
{
    public sealed class TimedTriggerIndicator : ItemController
    {
        private Color color;
        private SpriteFont font;
        private IGameplay gameplay;
        private Vector2 textPosition;
        private TimedTrigger timedTrigger;
        private StringBuilder sb;

        public TimedTrigger TimedTrigger
        {
            get { return timedTrigger; }
            set
            {
                timedTrigger = value;
                // Setting a trigger makes the indicator visible; setting null hides it.
                Item.Visible = timedTrigger != null;
            }
        }

        protected override void Initialize(Item item)
        {
            base.Initialize(item);
            gameplay = Item.Layer.Level.Gameplay;
            font = gameplay.Content.Load<SpriteFont>(item.GetCustomProperty<string>("Font"));
            var rectangleItem = (RectangleItem) Item;
            textPosition = Item.Position;
            // Text is shifted by half the gap between the rectangle height and the font line
            // height. Example: height 40 and line spacing 20 move it 10 px up and 10 px right.
            var dif = Math.Abs(rectangleItem.Height - font.LineSpacing)/2f;
            textPosition.Y -= dif;
            textPosition.X += dif;
            color = item.Color;
            // The item's own colour is kept for the text, and the item is made fully transparent.
            item.Color = new Color(0, 0, 0, 0);
            item.Visible = false;
            sb = new StringBuilder();
        }

        public override void Update(float elapsedTime)
        {
            if (!Item.Visible) return;
            if (TimedTrigger == null)
                Item.Visible = false;
            else
            {
                if (TimedTrigger.Timer.IsReady || !TimedTrigger.Item.Active)
                    TimedTrigger = null;

                if (TimedTrigger != null)
                {
                    sb.Length = 0;
                    // Example: 75.456 s left gives minutes 1 and seconds 15.456, shown as "Time
                    // Left: 1:15.46".
                    var timeLeft = TimedTrigger.Timer.TotalDuration - TimedTrigger.Timer.CurrentDuration;
                    var minutes = (int) (timeLeft/60);
                    var seconds = timeLeft%60;
                    sb.Append("Time Left: ").Append(minutes).Append(":").Append(Math.Round(seconds, 2));
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.DrawString(font, sb, textPosition, color);
        }
    }
}
