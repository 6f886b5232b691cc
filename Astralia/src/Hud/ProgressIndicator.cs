#if WINDOWS_PHONE
using Microsoft.Xna.Framework.Phone;
#endif
using Astralia.Controllers;
using Astralia.Gleed2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Toolkit;

namespace Astralia.Hud
{
    public sealed class ProgressIndicator : ItemController
    {
        RectangleItem indicator;
        public float ProgressPercentage;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);
            indicator = (RectangleItem)Item;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            Primitives2D.DrawLine(spriteBatch, indicator.Position,
                ProgressPercentage * indicator.Width, 0,
                indicator.FillColor, indicator.Height);
        }
    }
}
