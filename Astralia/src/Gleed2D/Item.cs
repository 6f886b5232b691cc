/*
 * Holds the state shared by all level objects: name, position, visibility, custom properties,
 * layer and an optional controller, serialized to XML together with the four shape subclasses
 * listed below. After loading, Initialize either rewrites a prototype layer's stored shapes into
 * this item's frame or merges that layer's properties into the item and creates the controller
 * named by its "Controller" property. Update and HandleInput then hand off to that controller.
 * Copy yields a duplicate with its own property objects, and LocalToWorld and WorldToLocal convert
 * points between the item's frame and the world using Position and Rotation.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Toolkit;
using Astralia.Controllers;

namespace Astralia.Gleed2D
{
    /// <summary>
    /// Lets XmlSerializer read and write the concrete subclasses wherever an Item-typed value
    /// appears.
    /// </summary>
    [System.Xml.Serialization.XmlInclude(typeof (TextureItem))]
    [System.Xml.Serialization.XmlInclude(typeof (RectangleItem))]
    [System.Xml.Serialization.XmlInclude(typeof (CircleItem))]
    [System.Xml.Serialization.XmlInclude(typeof (PathItem))]
    public abstract class Item : ICopiable
    {
        public delegate void ItemVisibilityChanged(bool visible);

        public delegate void AddedToLayer(Layer layer);

        public delegate void RemovedFromLayer(Layer layer);

        [System.Xml.Serialization.XmlAttribute] public string Name;
        
        /// <summary>
        /// Not serialized; Initialize sets it from the "Active" custom property, and EventEngine
        /// skips and drops script items whose flag is false.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore] public bool Active;

        /// <summary>
        /// Created in Initialize only when a "Controller" property exists; while it is null,
        /// HandleInput and the base Update do nothing.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore] public IItemController Controller;

        public Vector2 Position;

        private bool visible;

        public Gleed2DSerializableDictionary CustomProperties;

        /// <summary>
        /// Set true at the end of Initialize and cleared on copies, marking a duplicate as not yet
        /// initialized.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore] protected bool Initialized;

        public event ItemVisibilityChanged OnItemVisibilityChanged;

        [System.Xml.Serialization.XmlAttribute] public bool Visible
        {
            get { return visible; }
            set
            {
                // The event fires only on an actual change, so assigning the current value raises
                // nothing.
                if (visible != value)
                {
                    visible = value;
                    if (OnItemVisibilityChanged != null)
                        OnItemVisibilityChanged(visible);
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore] public abstract Color Color { get; set; }
        [System.Xml.Serialization.XmlIgnore] public abstract Rectangle Rect { get; }


        public virtual void Load(ContentManager contentManager)
        {
        }

        /// <summary>
        /// Every item starts with an empty dictionary, so property lookups on an item with no
        /// properties find nothing instead of failing on a null reference.
        /// </summary>
        protected Item()
        {
            CustomProperties = new Gleed2DSerializableDictionary();
            Initialized = false;
        }

        /// <summary>
        /// Null until assigned from inside the assembly; Gameplay requires it, and
        /// EventEngine.Update does nothing while it is null.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Layer Layer { get; internal set; }

        [System.Xml.Serialization.XmlIgnore]
        public float Radius { get; protected set; }

        /// <summary>
        /// Walks Layer and then Level on each call, so it throws NullReferenceException while the
        /// item is not on a layer.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public IGameplay Gameplay
        {
            get { return this.Layer.Level.Gameplay; }
        }

        /// <summary>
        /// Items without rotation report 0 and ignore assignments, which reduces LocalToWorld and
        /// WorldToLocal to a pure shift by Position.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public virtual float Rotation
        {
            get { return 0f; }
            set { }
        }

        /// <summary>
        /// MemberwiseClone shares reference fields, so the copy keeps the same Controller, Layer
        /// and event subscribers as the original; only Position and CustomProperties are replaced,
        /// and Initialized is cleared.
        /// </summary>
        public virtual object Copy()
        {
            var copy = (Item) MemberwiseClone();
            copy.Initialized = false;
            copy.Position = new Vector2(Position.X, Position.Y);
            copy.CustomProperties = new Gleed2DSerializableDictionary();
            // Each property is a new object holding the same value, so a value changed on the copy
            // leaves the original's property as it was.
            foreach (var pair in CustomProperties)
                copy.CustomProperties.Add(pair.Key, new CustomProperty(pair.Value.name, pair.Value.value,
                                                                       pair.Value.type, pair.Value.description));

            return copy;
        }

        public event AddedToLayer OnAddedToLayer;

        public void InvokeOnAddedToLayer()
        {
            // Reading the event into a local first means a handler removed between the null check
            // and the call cannot leave a null delegate to invoke; InvokeOnRemovedFromLayer does
            // the same.
            var temp = OnAddedToLayer;
            if (temp != null)
                temp(Layer);
        }

        public event RemovedFromLayer OnRemovedFromLayer;

        public void InvokeOnRemovedFromLayer()
        {
            var temp = OnRemovedFromLayer;
            if (temp != null)
                temp(Layer);
        }

        /// <summary>
        /// Passes default(T) as the fallback to the dictionary lookup; the overload below lets the
        /// caller choose the fallback, as Initialize does with "Active" and true.
        /// </summary>
        public T GetCustomProperty<T>(string propertyName)
        {
            T result;
            CustomProperties.TryGetCustomProperty<T>(propertyName, out result, default(T));
            return result;
        }

        public T GetCustomProperty<T>(string propertyName, T defaultValue)
        {
            T result;
            CustomProperties.TryGetCustomProperty<T>(propertyName, out result, defaultValue);
            return result;
        }

        /// <summary>
        /// Returns the lookup's success flag, so callers can tell a missing property from one that
        /// holds the default value.
        /// </summary>
        public bool TryGetCustomProperty<T>(string propertyName, out T propertyValue)
        {
            return CustomProperties.TryGetCustomProperty<T>(propertyName, out propertyValue, default(T));
        }

        public void SetCustomProperty(string propertyName, object propertyValue)
        {
            CustomProperties.SetCustomProperty(propertyName, propertyValue);
        }

        /// <summary>
        /// With prototypeMode and a layer, the shapes stored in that layer's properties are
        /// rewritten into this item's local frame; otherwise this item takes on the layer's
        /// properties and builds its controller.
        /// </summary>
        internal virtual void Initialize(Layer prototypeLayer, bool prototypeMode)
        {
            if (prototypeMode && prototypeLayer != null)
            {
                // The layer's "Item" property is skipped by the loop and has its Position zeroed
                // afterwards instead of being converted.
                var item = prototypeLayer.CustomProperties.GetCustomProperty<Item>("Item");
                foreach (var pair in prototypeLayer.CustomProperties)
                {
                    if (pair.Key.Equals("Item"))
                        continue;

                    var property = pair.Value;

                    // Conversion overwrites the stored shapes in place, so the layer's own
                    // properties change; with this item at (10, 5) and Rotation 0, a CircleItem at
                    // (11, 7) ends at (1, 2). Properties holding anything other than a PathItem,
                    // CircleItem or TextureItem are left unchanged.
                    if (property.value is PathItem)
                    {
                        var propertyValue = (PathItem) property.value;
                        for (var i = 0; i < propertyValue.WorldPoints.Length; i++)
                            propertyValue.WorldPoints[i] = WorldToLocal(ref propertyValue.WorldPoints[i]);
                    }
                    else if (property.value is CircleItem)
                    {
                        var propertyValue = property.value as CircleItem;
                        propertyValue.Position = WorldToLocal(ref propertyValue.Position);
                    }
                    else if (property.value is TextureItem)
                    {
                        var propertyValue = property.value as TextureItem;
                        propertyValue.Position = WorldToLocal(ref propertyValue.Position);
                    }
                }
                // Places the layer's "Item" at the origin of the local frame.
                item.Position = Vector2.Zero;
            }
            else
            {
                if (prototypeLayer != null)
                {
                    // Stores the layer itself under "Prototype", then adds a clone of each layer
                    // property whose key the item lacks, so values set on the item win: layer
                    // {Speed: 2, Controller: X} with item {Speed: 5} keeps Speed 5 and gains a
                    // clone of Controller.
                    CustomProperties.SetCustomProperty("Prototype", prototypeLayer);
                    foreach (var pair in prototypeLayer.CustomProperties)
                        if (!CustomProperties.ContainsKey(pair.Key))
                            CustomProperties.Add(pair.Key, pair.Value.Clone());
                }

                // The merge above must come first, because the controller's Initialize runs inside
                // CreateInstance and may read merged properties, as EventEngine does with
                // RepeatEvent and the numbered Script keys.
                string type;
                if (CustomProperties.TryGetCustomProperty("Controller", out type))
                    Controller = ItemController.CreateInstance(type, this);

                // Defaults to true when the item has no "Active" property.
                Active = this.GetCustomProperty("Active", true);
            }
            Initialized = true;
        }

        public void HandleInput(Toolkit.GameStates.InputState input, PlayerIndex? controllingPlayer, float elapsedTime)
        {
            if (Controller != null)
                Controller.HandleInput(input, controllingPlayer, elapsedTime);
        }

        /// <summary>
        /// Subclasses that override this must call the base method or their controller stops
        /// updating.
        /// </summary>
        public virtual void Update(float elapsedTime)
        {
            if (Controller != null)
                Controller.Update(elapsedTime);
        }

        public virtual void Draw(SpriteBatch spriteBatch)
        {
        }

        /// <summary>
        /// Builds a rotation matrix and a translation matrix and multiplies them by hand as
        /// rotation times translation; with XNA's row vectors that rotates the point about the
        /// item's origin and then moves it by Position. If cos is 0 and sin is 1, with Position
        /// (10, 5), local (1, 0) maps to (10, 6): x' = 1×0 + 0×(−1) + 10 = 10 and y' = 1×1 + 0×0 +
        /// 5 = 6.
        /// </summary>
        public void LocalToWorld(ref Vector2 v, out Vector2 result)
        {
            Matrix rotation;
            var cos = (float) FastTrig.Cos(Rotation);
            var sin = (float) FastTrig.Sin(Rotation);
            rotation.M11 = cos;
            rotation.M12 = sin;
            rotation.M13 = 0f;
            rotation.M14 = 0f;
            rotation.M21 = -sin;
            rotation.M22 = cos;
            rotation.M23 = 0f;
            rotation.M24 = 0f;
            rotation.M31 = 0f;
            rotation.M32 = 0f;
            rotation.M33 = 1f;
            rotation.M34 = 0f;
            rotation.M41 = 0f;
            rotation.M42 = 0f;
            rotation.M43 = 0f;
            rotation.M44 = 1f;
            Matrix translation;
            translation.M11 = 1f;
            translation.M12 = 0f;
            translation.M13 = 0f;
            translation.M14 = 0f;
            translation.M21 = 0f;
            translation.M22 = 1f;
            translation.M23 = 0f;
            translation.M24 = 0f;
            translation.M31 = 0f;
            translation.M32 = 0f;
            translation.M33 = 1f;
            translation.M34 = 0f;
            translation.M41 = Position.X;
            translation.M42 = Position.Y;
            translation.M43 = 0f;
            translation.M44 = 1f;

            // The sixteen assignments below are the full row-by-column product rotation ×
            // translation; given the zeros above, the result is the rotation block with Position
            // in M41 and M42.
            var transform = Matrix.Identity;
            transform.M11 = rotation.M11*translation.M11 + rotation.M12*translation.M21 + rotation.M13*translation.M31 +
                          rotation.M14*translation.M41;
            transform.M12 = rotation.M11*translation.M12 + rotation.M12*translation.M22 + rotation.M13*translation.M32 +
                          rotation.M14*translation.M42;
            transform.M13 = rotation.M11*translation.M13 + rotation.M12*translation.M23 + rotation.M13*translation.M33 +
                          rotation.M14*translation.M43;
            transform.M14 = rotation.M11*translation.M14 + rotation.M12*translation.M24 + rotation.M13*translation.M34 +
                          rotation.M14*translation.M44;
            transform.M21 = rotation.M21*translation.M11 + rotation.M22*translation.M21 + rotation.M23*translation.M31 +
                          rotation.M24*translation.M41;
            transform.M22 = rotation.M21*translation.M12 + rotation.M22*translation.M22 + rotation.M23*translation.M32 +
                          rotation.M24*translation.M42;
            transform.M23 = rotation.M21*translation.M13 + rotation.M22*translation.M23 + rotation.M23*translation.M33 +
                          rotation.M24*translation.M43;
            transform.M24 = rotation.M21*translation.M14 + rotation.M22*translation.M24 + rotation.M23*translation.M34 +
                          rotation.M24*translation.M44;
            transform.M31 = rotation.M31*translation.M11 + rotation.M32*translation.M21 + rotation.M33*translation.M31 +
                          rotation.M34*translation.M41;
            transform.M32 = rotation.M31*translation.M12 + rotation.M32*translation.M22 + rotation.M33*translation.M32 +
                          rotation.M34*translation.M42;
            transform.M33 = rotation.M31*translation.M13 + rotation.M32*translation.M23 + rotation.M33*translation.M33 +
                          rotation.M34*translation.M43;
            transform.M34 = rotation.M31*translation.M14 + rotation.M32*translation.M24 + rotation.M33*translation.M34 +
                          rotation.M34*translation.M44;
            transform.M41 = rotation.M41*translation.M11 + rotation.M42*translation.M21 + rotation.M43*translation.M31 +
                          rotation.M44*translation.M41;
            transform.M42 = rotation.M41*translation.M12 + rotation.M42*translation.M22 + rotation.M43*translation.M32 +
                          rotation.M44*translation.M42;
            transform.M43 = rotation.M41*translation.M13 + rotation.M42*translation.M23 + rotation.M43*translation.M33 +
                          rotation.M44*translation.M43;
            transform.M44 = rotation.M41*translation.M14 + rotation.M42*translation.M24 + rotation.M43*translation.M34 +
                          rotation.M44*translation.M44;
            Vector2.Transform(ref v, ref transform, out result);
        }
        
        public Vector2 WorldToLocal(ref Vector2 v)
        {
            // Undoes LocalToWorld: the negated translation first, then the negated rotation. At
            // Rotation 0 and Position (10, 5), world (11, 7) becomes (1, 2).
            Matrix rotation = Matrix.CreateRotationZ(-Rotation);
            Matrix translation = Matrix.CreateTranslation(new Vector3(-Position, 0f));
            Matrix matrix = translation*rotation;
            return Vector2.Transform(v, matrix);
        }

        public override string ToString()
        {
            return base.ToString() + " " + Name;
        }
    }
}
