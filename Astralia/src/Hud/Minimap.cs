/*
 * Draws a radar of nearby bodies around the player, plus edge arrows pointing at points of
 * interest. Initialize derives a scale from the minimap's width and configured range and builds a
 * transform from world space onto the minimap texture. Each Draw asks the world physics for bodies
 * in a square around the player, moves each visible, active, large one through that transform and
 * draws it in its faction or tint color. Arrows for each POI marker are then placed on a circle
 * around the minimap position, pointing toward the marker.
 */
using System.Collections.Generic;
using Astralia.Ai;
using Astralia.Attributes;
using Astralia.Controllers;
using Astralia.Gleed2D;
using Astralia.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;
using Toolkit;
using System;


namespace Astralia.Hud
{
    public sealed class Minimap : ItemController
    {
        /// <summary>
        /// Reused each frame; cleared before every query to avoid allocation.
        /// </summary>
        private readonly List<RigidBody> mapBodies = new List<RigidBody>(1024);
        IGameplay gameplay;

        float mapRange;
        float mapScale;
        Matrix minimapTransform;
        Vector2 minimapPos;

        TextureItem directionIndicator;
        float indicatorRadius;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);

            gameplay = Item.Layer.Level.Gameplay;
            var tex = (TextureItem) Item;
            minimapPos = tex.Position;
            mapRange = Item.GetCustomProperty<float>("Range");
            directionIndicator = Item.GetCustomProperty<TextureItem>("DirectionIndicator");
            // The map range is fitted to 90% of the texture width; for example width 200 and range
            // 4000 give 180 / 4000 = 0.045 pixels per world unit.
            mapScale = (0.9f*tex.Rect.Width)/mapRange;
            // Arrows sit on a circle whose diameter is the same 90% of the width, 90 pixels for a
            // 200-wide texture.
            indicatorRadius = (0.9f*tex.Rect.Width)/2;
            // Scales world offsets and then moves them to minimapPos, so an offset of zero lands
            // on minimapPos.
            minimapTransform = Matrix.CreateScale(mapScale, mapScale, 0f) *
                               Matrix.CreateTranslation(minimapPos.X, minimapPos.Y, 0);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            float rangeX = mapRange;
            float rangeY = mapRange;
            Vector2 playerPos = gameplay.Player.Position;

            // A square of side mapRange centred on the player; both the physics query and the crop
            // below use it.
            var mapTest = new Rectangle((int) (playerPos.X - rangeX/2), (int) (playerPos.Y - rangeY/2),
                (int)rangeX, (int)rangeY);

            mapBodies.Clear();
            IWorldPhysics worldPhysics = (IWorldPhysics)gameplay.World.Controller;
            worldPhysics.GetNeighbours(mapTest, mapBodies);

            // Subtracting the player position first puts the player at minimapPos, with everything
            // else drawn relative to it.
            Matrix mapTransform = Matrix.CreateTranslation(-playerPos.X, -playerPos.Y, 0) * minimapTransform;
            for (int i = 0; i < mapBodies.Count; i++)
            {
                if (mapBodies[i].Item is TextureItem)
                {
                    RigidBody body = mapBodies[i];
                    Item item = body.Item;
                    // Bodies with radius under 40 are skipped so small objects do not clutter the
                    // map.
                    if (!item.Visible || !item.Active || item.Radius < 40f) continue;
                    Vector2 itemPos = item.Position;

                    //transform does't always seem to work (in the case of minimap objects moving around the player position, they *should* be cropped)
                    if (mapTest.Contains((int) itemPos.X, (int) itemPos.Y))
                    {
                        Vector2.Transform(ref itemPos, ref mapTransform, out itemPos);
                        // The drawn size is the scaled diameter with a floor of 5 pixels; radius
                        // 50 at scale 0.045 gives 4.5, raised to 5.
                        float size = item.Radius * mapScale*2;
                        if (size < 5f) size = 5f;

                        // Moves back by half the size to centre the mark on the body's position.
                        itemPos.X -= size / 2;
                        itemPos.Y -= size / 2;

                        Color color;
                        // Bodies in a layer with a faction-aware controller use their faction's
                        // color; the rest use their own tint.
                        if (item.Layer != null && item.Controller is IFactionAware)
                            color = item.Controller.Faction().Item.Color;
                        else
                            color = ((TextureItem) item).TintColor;

                        spriteBatch.DrawLine(itemPos, size, 0, color, size);
                    }
                }
            }

            List<Item> markers = Item.Gameplay.PoiMarkers;
            for (int i = 0; i < markers.Count; i++)
            {
                Item marker = markers[i];

                // Each arrow is placed at the angle from the player to the marker and rotated by
                // that same angle, so it points outward toward the marker.
                float angle = Vector2Ext.GetAngle(marker.Position - gameplay.Player.Position);
                Vector2 indicatorOffset = Vector2Ext.CreateVector2(angle, indicatorRadius);

                SpriteSheet spriteSheet = Item.Layer.Level.SpriteSheet;
                spriteBatch.Draw(spriteSheet.Texture,
                                 minimapPos + indicatorOffset,
                                 directionIndicator.TextureSourceRectangle,
                                 marker.Color,
                                 angle,
                                 directionIndicator.Origin,
                                 directionIndicator.Scale,
                                 SpriteEffects.None,
                                 0);
            }
        }
    }
}
