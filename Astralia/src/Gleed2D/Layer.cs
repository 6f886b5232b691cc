/*
 * A Layer holds an ordered list of items together with its custom properties, its visibility and
 * an optional layer controller. Initialize must run before Update or Draw. In prototype mode it
 * fills in missing properties from an "InheritFrom" layer. Outside prototype mode it creates the
 * controller, then attaches each item to the layer and to its prototype. Add, InsertBefore,
 * InsertAfter and Remove only queue changes, and Update applies them once the item loop has
 * finished, so items can change the layer during their own update. Draw skips items outside the
 * viewport, and CreateItemFromPrototype builds new items from a prototype layer's "Item" property.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Astralia.Controllers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Toolkit;
using Toolkit.GameStates;

namespace Astralia.Gleed2D
{
    public class Layer
    {
        public delegate void LayerVisibilityChanged(bool visible);
        /// <summary>
        /// Raised only by the Visible setter, and only when the value really changes.
        /// </summary>
        public event LayerVisibilityChanged OnLayerVisibilityChanged;

        /// <summary>
        /// Not read from the XML; Initialize assigns it from the owning level.
        /// </summary>
        [XmlIgnore]
        public Level Level { get; set; }

        // The custom properties of a Layer
        public Gleed2DSerializableDictionary CustomProperties;

        // The Items on the layer
        public List<Item> Items;

        [XmlAttribute]
        public String Name;

        private bool visible;
        [XmlAttribute]
        public bool Visible
        {
            get { return visible; }
            set
            {
                // Setting the value it already has raises no event.
                if (visible != value)
                {
                    visible = value;
                    if (OnLayerVisibilityChanged != null) OnLayerVisibilityChanged(visible);
                }
            }
        }

        public Vector2 ScrollSpeed;

        [XmlIgnore]
        public ILayerController Controller;

        /// <summary>
        /// These pending-change queues are filled by Add, InsertBefore, InsertAfter and Remove and
        /// emptied at the end of Update; 256 is only the starting capacity.
        /// </summary>
        private readonly List<Item> addBuffer = new List<Item>(256);
        private readonly List<KeyValuePair<Item, Item>> insertBeforeBuffer = new List<KeyValuePair<Item, Item>>(256);
        private readonly List<KeyValuePair<Item, Item>> insertAfterBuffer = new List<KeyValuePair<Item, Item>>(256);
        private readonly List<Item> removeBuffer = new List<Item>(256);

        public Layer()
        {
            // Used when the XML gives no scroll speed: one on both axes.
            ScrollSpeed = Vector2.One;
            Items = new List<Item>(1024);
            CustomProperties = new Gleed2DSerializableDictionary();
        }

        internal void Initialize(Level level, bool prototypeMode)
        {
            Level = level;

            if (prototypeMode)
            {
                // Do we need to inherit?
                String inheritLayerName = CustomProperties.GetCustomProperty<String>("InheritFrom");
                if (inheritLayerName != null)
                {
                    // The layer named by InheritFrom must exist in this level; if no layer
                    // matches, this is null and reading its properties throws.
                    Layer inheritFromLayer = level.GetLayerByName(inheritLayerName);
                    Gleed2DSerializableDictionary inheritedCustomProperties = inheritFromLayer.CustomProperties;
                    foreach (KeyValuePair<String, CustomProperty> kv in inheritedCustomProperties)
                    {
                        // The layer's own values take precedence, and only missing keys are
                        // inherited; for example, a layer with Speed=2 inheriting Speed=5 and
                        // Color=red keeps Speed=2 and gains Color.
                        if (!CustomProperties.ContainsKey(kv.Key))
                        {
                            object inheritablePropertyValue = kv.Value.value;
                            object propertyValue;
                            // Copy is necessary as this object could be inherited from
                            // multiple sources and is custom to a layer. But of course,
                            // only if it is copiable to start with.
                            if (inheritablePropertyValue is ICopiable)
                                propertyValue = ((ICopiable)inheritablePropertyValue).Copy();
                            else
                                propertyValue = inheritablePropertyValue;
                            CustomProperties.SetCustomProperty(kv.Key, propertyValue);
                        }
                    }
                }
            }

            // Perform as much initialization as we can before things rely on this layer
            String controllerTypeName;
            // Prototype layers act as templates and get no controller; a controller is also
            // skipped when the level has no gameplay object.
            if (!prototypeMode && level.Gameplay != null && CustomProperties.TryGetCustomProperty("Controller", out controllerTypeName))
            {
                Controller = LayerController.CreateInstance(controllerTypeName, this);
            }


            for (int i = 0; i < Items.Count; i++)
            {
                Item item = Items[i];
                item.Layer = this;

                // Attach the prototype if necessary and create the controller
                String prototype = item.CustomProperties.GetCustomProperty<String>("Prototype");
                // If the level has no prototype set, the item's "Prototype" name is ignored and
                // the item is initialized with a null prototype; if a prototype set exists but
                // does not contain the name, the next line throws.
                Layer proto = (prototype == null || Level.Prototypes == null)
                                  ? null
                                  : Level.Prototypes.GetLayerByName(prototype);
                if (prototype != null && proto == null && Level.Prototypes != null)
                    throw new ArgumentException("Prototype " + prototype + " not found.");

                item.Initialize(proto, prototypeMode);
            }
        }

        /// <summary>
        /// A missing property yields default(T), for example null for a string or 0 for a float.
        /// </summary>
        public T GetCustomProperty<T>(String propertyName)
        {
            T value;
            CustomProperties.TryGetCustomProperty<T>(propertyName, out value, default(T));
            return value;
        }

        public T GetCustomProperty<T>(String propertyName, T defaultValue)
        {
            T value;
            CustomProperties.TryGetCustomProperty(propertyName, out value, defaultValue);
            return value;
        }

        public Boolean TryGetCustomProperty<T>(String propertyName, out T propertyValue)
        {
            return CustomProperties.TryGetCustomProperty(propertyName, out propertyValue, default(T));
        }

        /// <summary>
        /// Handles input for this layer.
        /// </summary>
        public void HandleInput(InputState input, PlayerIndex? controllingPlayer, float elapsedTime)
        {
            if (Controller != null)
                Controller.HandleInput(input, controllingPlayer, elapsedTime);

            // The count is read once; items queued through Add are not in Items yet, so they are
            // not handled in this pass.
            int count = Items.Count;
            for (int i = 0; i < count; i++)
            {
                Item item = Items[i];
                item.HandleInput(input, controllingPlayer, elapsedTime);
            }
        }

        /// <summary>
        /// Updates this layer.
        /// </summary>
        /// <param name="elapsedTime">Time since last frame.</param>
        public virtual void Update(float elapsedTime)
        {
            if (Controller != null)
                Controller.Update(elapsedTime);

            int count = Items.Count;
            for (int i = 0; i < count; i++)
            {
                Item item = Items[i];
                // Remove clears Layer at once while the item stays in Items until the queues are
                // applied below; this check stops removed items from updating during that gap.
                if (item.Active && item.Layer!=null)
                    item.Update(elapsedTime);
            }

            // The queues are applied in a fixed order: adds, insert-before, insert-after, then
            // removes. An item that is added and removed in the same frame is therefore gone by
            // the end of Update.
            int addBufferCount = addBuffer.Count;
            if (addBufferCount > 0)
            {
                for (int i = 0; i < addBufferCount; i++)
                {
                    Item item = addBuffer[i];
                    Items.Add(item);
                }
                addBuffer.Clear();
            }

            int insertBeforeBufferCount = insertBeforeBuffer.Count;
            if (insertBeforeBufferCount > 0)
            {
                for (int i = 0; i < insertBeforeBufferCount; i++)
                {
                    KeyValuePair<Item, Item> kvp = insertBeforeBuffer[i];
                    // A linear search. Because removals run last, an anchor removed in the same
                    // frame can still be found; an anchor not in the list makes the new item go at
                    // the end.
                    int itemIndex = Items.IndexOf(kvp.Key);
                    if (itemIndex >= 0)
                        Items.Insert(itemIndex, kvp.Value);
                    else
                        Items.Add(kvp.Value); // Insert at the end
                }
                insertBeforeBuffer.Clear();
            }

            int insertAfterBufferCount = insertAfterBuffer.Count;
            if (insertAfterBufferCount > 0)
            {
                for (int i = 0; i < insertAfterBufferCount; i++)
                {
                    KeyValuePair<Item, Item> kvp = insertAfterBuffer[i];
                    int itemIndex = Items.IndexOf(kvp.Key);
                    // Inserting at index + 1 puts the item directly after its anchor: Items [A, B]
                    // with InsertAfter(X, A) becomes [A, X, B].
                    if (itemIndex >= 0)
                        Items.Insert(itemIndex + 1, kvp.Value);
                    else
                        Items.Add(kvp.Value); // Insert at the end
                }
                insertAfterBuffer.Clear();
            }

            int removeBufferCount = removeBuffer.Count;
            if (removeBufferCount > 0)
            {
                // Remove the items from the layer
                for (int i = 0; i < removeBufferCount; i++)
                {
                    Item item = removeBuffer[i];
                    // Removes only the first occurrence; an item that is not in the list is simply
                    // ignored.
                    Items.Remove(item);
                }
                removeBuffer.Clear();
            }
        }

        /// <summary>
        /// Draws this layer to the screen.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Rectangle viewport)
        {
            // Always try to draw the controller first
            if (Controller != null)
            {
                // AlwaysDraw lets the controller draw even while the layer is hidden.
                if (Visible || Controller.AlwaysDraw)
                {
                    Controller.Draw(spriteBatch);
                }
            }
            
            // Layer shouldn't draw anything if it's not here
            if (!Visible)
                return;
            
            int counter = Items.Count;
            for (int i = 0; i < counter; i++)
            {
                Item item = Items[i];
                if (item.Active)
                {
                    if (item.Visible)
                    {
                        // The item's rectangle and the viewport overlap only if each one's left or
                        // top edge lies before the other's right or bottom edge. With a viewport
                        // from X=0 and width 800, an item at X=800 fails 800 < 800 and is skipped.
                        if (item.Rect.X < viewport.X+viewport.Width &&
                            viewport.X < item.Rect.X+item.Rect.Width &&
                            item.Rect.Y < viewport.Y+viewport.Height &&
                            viewport.Y < item.Rect.Y+item.Rect.Height)
                        {
                            // Intersected and on the screen.
                            item.Draw(spriteBatch); 
                        }
                    }
                    // Item controllers are not culled against the viewport, and with AlwaysDraw
                    // they draw even when their item is invisible.
                    IItemController controller = item.Controller;
                    if (controller != null)
                    {
                        if (item.Visible || controller.AlwaysDraw)
                        {
                            controller.Draw(spriteBatch);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The item is linked to this layer and notified at once, but it only joins Items at the
        /// end of the next Update, so GetItemByName cannot find it until then.
        /// </summary>
        public void Add(Item item)
        {
            item.Layer = this;
            item.InvokeOnAddedToLayer();
            addBuffer.Add(item);
        }

        public void InsertBefore(Item item, Item beforeItem)
        {
            item.Layer = this;
            item.InvokeOnAddedToLayer();
            insertBeforeBuffer.Add(new KeyValuePair<Item, Item>(beforeItem, item));
        }

        public void InsertAfter(Item item, Item afterItem)
        {
            item.Layer = this;
            item.InvokeOnAddedToLayer();
            insertAfterBuffer.Add(new KeyValuePair<Item, Item>(afterItem, item));
        }

        /// <summary>
        /// The item is notified and detached at once but stays in Items until the end of the next
        /// Update; Draw checks only Active and Visible, so the item can still be drawn in the
        /// meantime.
        /// </summary>
        public void Remove(Item item)
        {
            item.InvokeOnRemovedFromLayer();
            item.Layer = null;
            removeBuffer.Add(item);
        }

        public Item GetItemByName(String name)
        {
            // Returns the first item in list order whose name matches, or null; items still
            // waiting in the queues are not searched.
            for (int i = 0; i < Items.Count; i++)
            {
                Item item = Items[i];
                if (item.Name == name)
                    return item;
            }

            return null;
        }

        /// <summary>
        /// Instantiates an item defined by a prototype.
        /// </summary>
        /// <param name="prototype">Layer containing the item prototype.</param>
        /// <param name="customProperties">Custom properties to override for this instance or null to use all default definitions.</param>
        /// <param name="position">Position where to instantiate the prototype.</param>
        /// <returns></returns>
        public static Item CreateItemFromPrototype(Layer prototype, Dictionary<String, Object> customProperties, Vector2 position)
        {
            // The prototype layer must carry an "Item" custom property, and the new item is
            // produced by calling Copy on it.
            Item prototypeItem = prototype.GetCustomProperty<Item>("Item");
            Item newItem = (Item)prototypeItem.Copy();
            newItem.Position = position;
            if (customProperties != null)
            {
                foreach (KeyValuePair<String, Object> kvp in customProperties)
                {
                    // Overrides are applied before Initialize, so initialization already sees the
                    // overridden values.
                    newItem.SetCustomProperty(kvp.Key, kvp.Value);
                }
            }
            // Generate a unique name for the item by concatenating
            // the old name with a unique ID. Using a unique name helps in debugging.
            newItem.Name += NextId();
            // The returned item is initialized but belongs to no layer yet; the caller must add it
            // somewhere.
            newItem.Initialize(prototype, false);
            return newItem;
        }

        private static int id;
        private static int NextId()
        {
            return ++id;
        }

        public override string ToString()
        {
            return base.ToString() + ": " + Name;
        }
    }
}
