/*
 * Steers a ship toward the mouse pointer and draws a cursor sprite at the target. HandleInput maps
 * the pointer from screen pixels into virtual resolution and then into world space, and stores the
 * result as Target. Draw adds the cursor, rotated to the current steering direction, after the
 * base drawing.
 */
#region Using Statements
using Toolkit;
using Astralia.Gleed2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Astralia.Physics;
using Toolkit.GameStates;

#endregion

namespace Astralia.Steering
{
    /// <summary>
    /// The steering behavior that makes a ship follow the mouse pointer.
    /// </summary>
    internal class MouseDrivingBehavior : DrivingBehavior
    {
        private readonly TextureItem drivingCursorTexture;
        private readonly IGameplay gameplay;
        private Vector2 mouseTarget;

        public MouseDrivingBehavior(RigidBody body)
            : base(body)
        {
            gameplay = body.Item.Layer.Level.Gameplay;
            // The cursor's source rectangle, tint, origin and scale come from a TextureItem custom
            // property, and the sprite sheet texture is used for the image.
            drivingCursorTexture = body.Item.GetCustomProperty<TextureItem>("DrivingCursorTexture");
        }
        #region IDrivingBehavior Members

        public override void HandleInput(InputState input, PlayerIndex? controllingPlayer, float elapsedTime)
        {
            mouseTarget.X = input.CurrentMouseState.X;
            mouseTarget.Y = input.CurrentMouseState.Y;

            // Screen pixels are first scaled into the game's virtual resolution, the space the
            // camera transform works in.
            mouseTarget = gameplay.ScreenToVirtual(ref mouseTarget);

            var inv = gameplay.Camera.GetTransformationMatrix();
            // Inverting the camera matrix maps a point seen through the camera back to world
            // coordinates, where the ship's target lives.
            Matrix.Invert(ref inv, out inv);
            Vector2.Transform(ref mouseTarget, ref inv, out mouseTarget);

            Target = mouseTarget;
        }



        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
            DrawDrivingCursor(spriteBatch);
        }
        #endregion

        private void DrawDrivingCursor(SpriteBatch spriteBatch)
        {
            // Nothing is drawn while Target has no value.
            if (Target.HasValue == false)
            {
                return;
            }

            // The cursor is rotated to match the steering direction, so it points the way the ship
            // is being pulled.
            var angle = SteeringDirection.GetAngle();
            spriteBatch.Draw(Body.Item.Layer.Level.SpriteSheet.Texture, Target.Value,
                drivingCursorTexture.TextureSourceRectangle, drivingCursorTexture.TintColor, angle,
                drivingCursorTexture.Origin, drivingCursorTexture.Scale, SpriteEffects.None, 0.0f);
        }
    }
}
