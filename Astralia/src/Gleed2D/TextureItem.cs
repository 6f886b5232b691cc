/*
 * Draws a level item from a texture, using either one region of the level's shared sprite sheet or
 * a whole texture loaded for this item alone. Load fetches that separate texture only when the
 * level has no sprite sheet, and Initialize then reads the texture's bounds, so without a sheet
 * Load has to run first. Initialize also derives a collision Radius and a square bounding rect,
 * and links any Overlay and Underlay items named in custom properties, marking them not visible.
 * Draw places those two by rotating their own Position around this item and draws underlay, item
 * and overlay in that order. Update keeps the cached rect in step with Position.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Toolkit;
using SpriteSheet = SpriteSheetRuntime.SpriteSheet;

namespace Astralia.Gleed2D
{
    /// <summary>
    /// A textured item.
    /// </summary>
    public class TextureItem : Item, ICopiable
    {
        #region Fields
        /// <summary>
        /// The custom Texture to be stored in an item
        /// </summary>
        public string texture_filename;

        /// <summary>
        /// The title of the asset to be loaded
        /// </summary>
        public string asset_name;

        /// <summary>
        /// The Texture2D that this Item will be drawn with.
        /// </summary>
        [XmlIgnore]
        public Texture2D texture;

        /// <summary>
        /// The rotation angle of this item, stored as "Rotation".
        /// </summary>
        [XmlElement(ElementName = "Rotation")]
        public float Angle;

        /// <summary>
        /// The origin of this item's texture.
        /// </summary>
        public Vector2 Origin;

        /// <summary>
        /// The current Scale of this item.
        /// </summary>
        public Vector2 Scale;

        /// <summary>
        /// The Tint color of this item.
        /// </summary>
        public Color TintColor;

        /// <summary>
        /// Whether to flip this texture horizontally.
        /// </summary>
        public bool FlipHorizontally;

        /// <summary>
        /// Whether to flip this texture vertically.
        /// </summary>
        public bool FlipVertically;

        /// <summary>
        /// The second texture that will be drawn on top of this item
        /// </summary>
        [XmlIgnore]
        public TextureItem Overlay;

        /// <summary>
        /// The second texture that will be drawn underneith this item
        /// </summary>
        [XmlIgnore]
        public TextureItem Underlay;

        /// <summary>
        /// Region of texture2D drawn for this item: the sprite-sheet entry for asset_name, or the
        /// full texture bounds when there is no sheet. It is set in Initialize, and Raygun reads it
        /// to size and scale its ray.
        /// </summary>
        public Rectangle TextureSourceRectangle;
        #endregion

        #region Private Fields
        /// <summary>
        /// Scratch rectangle that ComputeRect fills and returns; Rectangle is a struct, so callers
        /// receive a copy.
        /// </summary>
        private Rectangle _computedRect;
        /// <summary>
        /// Source region of the Overlay's texture, found the same way as TextureSourceRectangle;
        /// underlaySourceRectangle holds the same for Underlay.
        /// </summary>
        private Rectangle overlaySourceRectangle;
        /// <summary>
        /// Cached world bounds returned by Rect; it is recomputed only in Initialize and Update.
        /// </summary>
        private Rectangle rect;
        /// <summary>
        /// Index of asset_name in the sprite sheet, or -1 when the level has no sheet.
        /// </summary>
        private int textureIndex;
        private Rectangle textureRectangle;
        private Rectangle underlaySourceRectangle;
        private Rectangle worldRectangle;
        /// <summary>
        /// Texture actually passed to SpriteBatch: the sprite sheet's texture when there is one,
        /// otherwise the texture Load read.
        /// </summary>
        private Texture2D texture2D;
        #endregion

        #region Properties
        /// <summary>
        /// The Rotation property.
        /// </summary>
        [XmlIgnore]
        public override float Rotation
        {
            get { return Angle; }
            // Wraps the value into the range -π to π by whole turns before storing it in Angle;
            // for example 7 becomes 7 − 2π ≈ 0.717 and -4 becomes ≈ 2.283. The getter returns
            // Angle as it is, so a value written straight to Angle, as XML loading does through
            // the Rotation element, is not wrapped.
            set
            {
                float val = value;
                while (val < (float) -Math.PI) val += (float) (Math.PI * 2);

                while (val > (float) Math.PI) val -= (float) (Math.PI * 2);
                Angle = val;
            }
        }

        /// <summary>
        /// Returns or sets the TintColor of this item.
        /// </summary>
        public override Color Color
        {
            // Maps the base Item's Color onto TintColor, which Draw uses to tint this item.
            get { return TintColor; }
            set { TintColor = value; }
        }

        /// <summary>
        /// Returns the rectangle the TextureItem occupies in the world
        /// </summary>
        public override Rectangle Rect
        {
            // Returns the cached rect rather than recomputing it, so a change to Position or
            // Radius shows up only after the next Update or Initialize.
            get { return rect; }
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Builds a square of side 2·Radius centred on Position, truncating each value to int. With
        /// Position (200, 100) and Radius 43.2: X = (int)156.8 = 156, Y = (int)56.8 = 56, side =
        /// (int)86.4 = 86.
        /// </summary>
        private Rectangle ComputeRect()
        {
            _computedRect.X = (int)(this.Position.X - this.Radius);
            _computedRect.Y = (int)(this.Position.Y - this.Radius);
            int dia = (int)(2 * this.Radius);
            _computedRect.Width = dia;
            _computedRect.Height = dia;
            return _computedRect;
        }
        #endregion

        #region Internal Functions
        /// <summary>
        /// The Initialize method.
        /// </summary>
        internal override void Initialize(Layer prototypeLayer, bool prototypeMode)
        {
            // Needs Layer set before it runs. Without a sprite sheet each item draws the whole
            // texture that Load read for it.
            SpriteSheet spriteSheet = Layer.Level.SpriteSheet;

            // With a sheet, every item draws from the sheet's single texture and is told apart
            // only by its source rectangle; without one, the item draws the texture Load read.
            texture2D = spriteSheet != null ? spriteSheet.Texture : texture;
            textureRectangle.X = 0;
            textureRectangle.Y = 0;

            textureIndex = spriteSheet != null ? spriteSheet.GetIndex(asset_name) : -1;
            // Without a sheet this dereferences texture, so Load must already have run for this
            // item.
            TextureSourceRectangle = spriteSheet != null ? spriteSheet.SourceRectangle(textureIndex) : texture.Bounds;
            // Takes half the larger scaled side, each side truncated to int before comparing: a
            // 64×32 source with Scale (1.5, 2) gives max(96, 64) / 2 = 48.
            Radius = Math.Max((int)(TextureSourceRectangle.Width * Scale.X), (int)(TextureSourceRectangle.Height * Scale.Y)) / 2.0f;

            textureRectangle.Width = TextureSourceRectangle.Width;
            textureRectangle.Height = TextureSourceRectangle.Height;
            // Shrinks the radius to 90% of that value, so the example's 48 becomes 43.2; Rect and
            // Raygun's hit test both use this smaller Radius.
            Radius *= 0.9f;
            // Filled here so that Rect is valid before the first Update.
            rect = ComputeRect();

            base.Initialize(prototypeLayer, prototypeMode);

            //Check for overlay item
            CustomProperty property;
            int overlayIndex;

            // An "Overlay" custom property must hold a TextureItem, or the cast throws. Its source
            // rectangle comes from the sheet by its asset_name, or from its own loaded texture
            // when there is no sheet.
            if (CustomProperties.TryGetValue("Overlay", out property))
            {
                // Draw later renders the overlay through Overlay.texture2D, which only the
                // overlay's own Initialize sets. The Visible flag cleared below is never checked
                // by this item's Draw, so the overlay is still drawn here.
                Overlay = (TextureItem) property.value;
                overlayIndex = spriteSheet != null ? spriteSheet.GetIndex(Overlay.asset_name) : -1;
                overlaySourceRectangle = spriteSheet != null ? spriteSheet.SourceRectangle(overlayIndex) : Overlay.texture.Bounds;

                //New overlay
                Overlay.Visible = false;
            }
            
            //Check for underlay item
            CustomProperty underlayProperty;

            // Same lookup as for Overlay, for an item drawn beneath this one.
            if (CustomProperties.TryGetValue("Underlay", out underlayProperty))
            {
                Underlay = (TextureItem) underlayProperty.value;
                int underlayIndex = spriteSheet != null ? spriteSheet.GetIndex(Underlay.asset_name) : -1;
                underlaySourceRectangle = spriteSheet != null ? spriteSheet.SourceRectangle(underlayIndex) : Underlay.texture.Bounds;

                //New Underlay
                Underlay.Visible = false;
            }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// The Draw method.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            // Items not attached to a layer draw nothing.
            if (Layer == null) return;
            SpriteEffects effect = SpriteEffects.None;

            // The flags combine with bitwise OR, so setting both flips both ways; the same effect
            // is also applied to the underlay and overlay.
            if (FlipHorizontally) effect |= SpriteEffects.FlipHorizontally;
            if (FlipVertically) effect |= SpriteEffects.FlipVertically;

            // Underlay.Position is treated as an offset in this item's local space: it is rotated
            // by this item's Rotation, then moved to this item's Position.
            if (Underlay != null)
            {
                #region Transform and Draw Underlay.Position
                // Rotation about Z and translation to Position, each written out entry by entry as
                // an XNA row-vector matrix.
                Matrix underlayRotation;
                Matrix underlayTranslation;
                float cos = (float)FastTrig.Cos(Rotation);
                float sin = (float)FastTrig.Sin(Rotation);
                underlayRotation.M11 = cos;
                underlayRotation.M12 = sin;
                underlayRotation.M13 = 0f;
                underlayRotation.M14 = 0f;
                underlayRotation.M21 = -sin;
                underlayRotation.M22 = cos;
                underlayRotation.M23 = 0f;
                underlayRotation.M24 = 0f;
                underlayRotation.M31 = 0f;
                underlayRotation.M32 = 0f;
                underlayRotation.M33 = 1f;
                underlayRotation.M34 = 0f;
                underlayRotation.M41 = 0f;
                underlayRotation.M42 = 0f;
                underlayRotation.M43 = 0f;
                underlayRotation.M44 = 1f;
                underlayTranslation.M11 = 1f;
                underlayTranslation.M12 = 0f;
                underlayTranslation.M13 = 0f;
                underlayTranslation.M14 = 0f;
                underlayTranslation.M21 = 0f;
                underlayTranslation.M22 = 1f;
                underlayTranslation.M23 = 0f;
                underlayTranslation.M24 = 0f;
                underlayTranslation.M31 = 0f;
                underlayTranslation.M32 = 0f;
                underlayTranslation.M33 = 1f;
                underlayTranslation.M34 = 0f;
                underlayTranslation.M41 = Position.X;
                underlayTranslation.M42 = Position.Y;
                underlayTranslation.M43 = 0f;
                underlayTranslation.M44 = 1f;
                // Starts from Identity, then overwrites every entry with the product rotation ×
                // translation, the same result as Matrix.Multiply(underlayRotation,
                // underlayTranslation); for a row vector this rotates first and translates second.
                // The product reduces to M11 = cos, M12 = sin, M21 = -sin, M22 = cos, M41 =
                // Position.X, M42 = Position.Y.
                Matrix underlayTransform = Matrix.Identity;
                underlayTransform.M11 = underlayRotation.M11 * underlayTranslation.M11 + underlayRotation.M12 * underlayTranslation.M21 + underlayRotation.M13 * underlayTranslation.M31 + underlayRotation.M14 * underlayTranslation.M41;
                underlayTransform.M12 = underlayRotation.M11 * underlayTranslation.M12 + underlayRotation.M12 * underlayTranslation.M22 + underlayRotation.M13 * underlayTranslation.M32 + underlayRotation.M14 * underlayTranslation.M42;
                underlayTransform.M13 = underlayRotation.M11 * underlayTranslation.M13 + underlayRotation.M12 * underlayTranslation.M23 + underlayRotation.M13 * underlayTranslation.M33 + underlayRotation.M14 * underlayTranslation.M43;
                underlayTransform.M14 = underlayRotation.M11 * underlayTranslation.M14 + underlayRotation.M12 * underlayTranslation.M24 + underlayRotation.M13 * underlayTranslation.M34 + underlayRotation.M14 * underlayTranslation.M44;
                underlayTransform.M21 = underlayRotation.M21 * underlayTranslation.M11 + underlayRotation.M22 * underlayTranslation.M21 + underlayRotation.M23 * underlayTranslation.M31 + underlayRotation.M24 * underlayTranslation.M41;
                underlayTransform.M22 = underlayRotation.M21 * underlayTranslation.M12 + underlayRotation.M22 * underlayTranslation.M22 + underlayRotation.M23 * underlayTranslation.M32 + underlayRotation.M24 * underlayTranslation.M42;
                underlayTransform.M23 = underlayRotation.M21 * underlayTranslation.M13 + underlayRotation.M22 * underlayTranslation.M23 + underlayRotation.M23 * underlayTranslation.M33 + underlayRotation.M24 * underlayTranslation.M43;
                underlayTransform.M24 = underlayRotation.M21 * underlayTranslation.M14 + underlayRotation.M22 * underlayTranslation.M24 + underlayRotation.M23 * underlayTranslation.M34 + underlayRotation.M24 * underlayTranslation.M44;
                underlayTransform.M31 = underlayRotation.M31 * underlayTranslation.M11 + underlayRotation.M32 * underlayTranslation.M21 + underlayRotation.M33 * underlayTranslation.M31 + underlayRotation.M34 * underlayTranslation.M41;
                underlayTransform.M32 = underlayRotation.M31 * underlayTranslation.M12 + underlayRotation.M32 * underlayTranslation.M22 + underlayRotation.M33 * underlayTranslation.M32 + underlayRotation.M34 * underlayTranslation.M42;
                underlayTransform.M33 = underlayRotation.M31 * underlayTranslation.M13 + underlayRotation.M32 * underlayTranslation.M23 + underlayRotation.M33 * underlayTranslation.M33 + underlayRotation.M34 * underlayTranslation.M43;
                underlayTransform.M34 = underlayRotation.M31 * underlayTranslation.M14 + underlayRotation.M32 * underlayTranslation.M24 + underlayRotation.M33 * underlayTranslation.M34 + underlayRotation.M34 * underlayTranslation.M44;
                underlayTransform.M41 = underlayRotation.M41 * underlayTranslation.M11 + underlayRotation.M42 * underlayTranslation.M21 + underlayRotation.M43 * underlayTranslation.M31 + underlayRotation.M44 * underlayTranslation.M41;
                underlayTransform.M42 = underlayRotation.M41 * underlayTranslation.M12 + underlayRotation.M42 * underlayTranslation.M22 + underlayRotation.M43 * underlayTranslation.M32 + underlayRotation.M44 * underlayTranslation.M42;
                underlayTransform.M43 = underlayRotation.M41 * underlayTranslation.M13 + underlayRotation.M42 * underlayTranslation.M23 + underlayRotation.M43 * underlayTranslation.M33 + underlayRotation.M44 * underlayTranslation.M43;
                underlayTransform.M44 = underlayRotation.M41 * underlayTranslation.M14 + underlayRotation.M42 * underlayTranslation.M24 + underlayRotation.M43 * underlayTranslation.M34 + underlayRotation.M44 * underlayTranslation.M44;

                Vector2 underlayPosition;
                // With Rotation π/2, Position (100, 50) and Underlay.Position (10, 0): x = 10·0 +
                // 0·(-1) + 100 = 100 and y = 10·1 + 0·0 + 50 = 60, so the underlay is drawn at
                // (100, 60).
                Vector2.Transform(ref Underlay.Position, ref underlayTransform, out underlayPosition);
                // Uses the underlay's own texture2D, source rectangle, TintColor and Origin, but
                // this item's Rotation, Scale and flip effect.
                spriteBatch.Draw(Underlay.texture2D, underlayPosition, underlaySourceRectangle, Underlay.TintColor, Rotation, Underlay.Origin, Scale, effect, 0);
                #endregion

            }
            //Draw this item once regardless
            spriteBatch.Draw(texture2D, Position, TextureSourceRectangle, TintColor, Rotation, Origin, Scale, effect, 0);

            // Same transform as for the underlay, built again from this item's Rotation and
            // Position; the overlay is drawn after this item.
            if (Overlay != null)
            {
                #region Transform and Draw Overlay.Position
                Matrix overlayRotation;
                Matrix overlayTranslation;
                float cos = (float)Math.Cos(Rotation);
                float sin = (float)Math.Sin(Rotation);
                overlayRotation.M11 = cos;
                overlayRotation.M12 = sin;
                overlayRotation.M13 = 0;
                overlayRotation.M14 = 0;
                overlayRotation.M21 = -sin;
                overlayRotation.M22 = cos;
                overlayRotation.M23 = 0;
                overlayRotation.M24 = 0;
                overlayRotation.M31 = 0;
                overlayRotation.M32 = 0;
                overlayRotation.M33 = 1;
                overlayRotation.M34 = 0;
                overlayRotation.M41 = 0;
                overlayRotation.M42 = 0;
                overlayRotation.M43 = 0;
                overlayRotation.M44 = 1;
                overlayTranslation.M11 = 1;
                overlayTranslation.M12 = 0;
                overlayTranslation.M13 = 0;
                overlayTranslation.M14 = 0;
                overlayTranslation.M21 = 0;
                overlayTranslation.M22 = 1;
                overlayTranslation.M23 = 0;
                overlayTranslation.M24 = 0;
                overlayTranslation.M31 = 0;
                overlayTranslation.M32 = 0;
                overlayTranslation.M33 = 1;
                overlayTranslation.M34 = 0;
                overlayTranslation.M41 = this.Position.X;
                overlayTranslation.M42 = this.Position.Y;
                overlayTranslation.M43 = 0;
                overlayTranslation.M44 = 1;
                Matrix transformation = Matrix.Identity;
                transformation.M11 = overlayRotation.M11 * overlayTranslation.M11 + overlayRotation.M12 * overlayTranslation.M21 + overlayRotation.M13 * overlayTranslation.M31 + overlayRotation.M14 * overlayTranslation.M41;
                transformation.M12 = overlayRotation.M11 * overlayTranslation.M12 + overlayRotation.M12 * overlayTranslation.M22 + overlayRotation.M13 * overlayTranslation.M32 + overlayRotation.M14 * overlayTranslation.M42;
                transformation.M13 = overlayRotation.M11 * overlayTranslation.M13 + overlayRotation.M12 * overlayTranslation.M23 + overlayRotation.M13 * overlayTranslation.M33 + overlayRotation.M14 * overlayTranslation.M43;
                transformation.M14 = overlayRotation.M11 * overlayTranslation.M14 + overlayRotation.M12 * overlayTranslation.M24 + overlayRotation.M13 * overlayTranslation.M34 + overlayRotation.M14 * overlayTranslation.M44;
                transformation.M21 = overlayRotation.M21 * overlayTranslation.M11 + overlayRotation.M22 * overlayTranslation.M21 + overlayRotation.M23 * overlayTranslation.M31 + overlayRotation.M24 * overlayTranslation.M41;
                transformation.M22 = overlayRotation.M21 * overlayTranslation.M12 + overlayRotation.M22 * overlayTranslation.M22 + overlayRotation.M23 * overlayTranslation.M32 + overlayRotation.M24 * overlayTranslation.M42;
                transformation.M23 = overlayRotation.M21 * overlayTranslation.M13 + overlayRotation.M22 * overlayTranslation.M23 + overlayRotation.M23 * overlayTranslation.M33 + overlayRotation.M24 * overlayTranslation.M43;
                transformation.M24 = overlayRotation.M21 * overlayTranslation.M14 + overlayRotation.M22 * overlayTranslation.M24 + overlayRotation.M23 * overlayTranslation.M34 + overlayRotation.M24 * overlayTranslation.M44;
                transformation.M31 = overlayRotation.M31 * overlayTranslation.M11 + overlayRotation.M32 * overlayTranslation.M21 + overlayRotation.M33 * overlayTranslation.M31 + overlayRotation.M34 * overlayTranslation.M41;
                transformation.M32 = overlayRotation.M31 * overlayTranslation.M12 + overlayRotation.M32 * overlayTranslation.M22 + overlayRotation.M33 * overlayTranslation.M32 + overlayRotation.M34 * overlayTranslation.M42;
                transformation.M33 = overlayRotation.M31 * overlayTranslation.M13 + overlayRotation.M32 * overlayTranslation.M23 + overlayRotation.M33 * overlayTranslation.M33 + overlayRotation.M34 * overlayTranslation.M43;
                transformation.M34 = overlayRotation.M31 * overlayTranslation.M14 + overlayRotation.M32 * overlayTranslation.M24 + overlayRotation.M33 * overlayTranslation.M34 + overlayRotation.M34 * overlayTranslation.M44;
                transformation.M41 = overlayRotation.M41 * overlayTranslation.M11 + overlayRotation.M42 * overlayTranslation.M21 + overlayRotation.M43 * overlayTranslation.M31 + overlayRotation.M44 * overlayTranslation.M41;
                transformation.M42 = overlayRotation.M41 * overlayTranslation.M12 + overlayRotation.M42 * overlayTranslation.M22 + overlayRotation.M43 * overlayTranslation.M32 + overlayRotation.M44 * overlayTranslation.M42;
                transformation.M43 = overlayRotation.M41 * overlayTranslation.M13 + overlayRotation.M42 * overlayTranslation.M23 + overlayRotation.M43 * overlayTranslation.M33 + overlayRotation.M44 * overlayTranslation.M43;
                transformation.M44 = overlayRotation.M41 * overlayTranslation.M14 + overlayRotation.M42 * overlayTranslation.M24 + overlayRotation.M43 * overlayTranslation.M34 + overlayRotation.M44 * overlayTranslation.M44;
                Vector2 postransform;
                Vector2.Transform(ref Overlay.Position, ref transformation, out postransform);
                // As with the underlay, only the texture, source rectangle, tint and origin come
                // from the overlay itself.
                spriteBatch.Draw(Overlay.texture2D, postransform, overlaySourceRectangle, Overlay.TintColor, Rotation, Overlay.Origin, Scale, effect, 0);
                #endregion
            }
        }

        /// <summary>
        /// The Update method.
        /// </summary>
        public override void Update(float elapsedTime)
        {
            // rect is recomputed after base.Update, so it reflects Position and Radius as they
            // stand once the base class has run.
            base.Update(elapsedTime);
            rect = ComputeRect();
        }

        /// <summary>
        /// The Load method.
        /// </summary>
        public override void Load(ContentManager contentManager)
        {
            // Loads a separate texture only when the level has no sprite sheet.
            if (Layer.Level.SpriteSheet != null) return;
            // The content path is the asset name under Textures, so asset_name "Rock" loads
            // "Textures\Rock"; texture_filename is not read here.
            texture = contentManager.Load<Texture2D>("Textures\\" + asset_name);
        }
        #endregion
    }
}
