using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using Astralia.Controllers;

using Astralia.Physics;
using Astralia.Misc;

using Toolkit;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpriteSheetRuntime;
using Toolkit.GameStates;

namespace Astralia.Gleed2D
{
    /// <summary>
    /// Gleed2D level read by XmlSerializer; public fields and attributes make up the file format,
    /// and XmlIgnore members are set up at runtime.
    /// </summary>
    public sealed class Level
    {
        public Gleed2DSerializableDictionary CustomProperties;
        public List<Layer> Layers;

        [XmlAttribute]
        public String Name;
        [XmlAttribute]
        public bool Visible;

        [XmlIgnore]
        public ILevelController Controller;

        /// <summary>
        /// Contains the previously created prototypes for the level.
        /// </summary>
        [XmlIgnore]
        public Level Prototypes;

        [XmlIgnore]
        public SpriteSheet SpriteSheet;

        // For generating names
        private int counter = 0;

        public Level()
        {
            Visible = true;

            Layers = new List<Layer>(16);
            CustomProperties = new Gleed2DSerializableDictionary();
        }

        /// Creates a new Level from the specified file, using the given ContentManager.
        /// The Level's Items will be initialized using their corresponding prototype.
        public static Level FromFile(String filename, ContentManager contentManager, SpriteSheet spriteSheet)
        {
            Level level = ReadLevelFile(filename, contentManager, spriteSheet);

            // Does this level need to load prototypes?
            String prototypesFilename = level.CustomProperties.GetCustomProperty<String>("Prototypes");
            // Prototype paths are relative to the content root, while the level filename is used
            // as given.
            if (prototypesFilename != null)
            {
                // Also load and parse the prototypes file
                Level prototypes = ReadLevelFile(
                    contentManager.RootDirectory + "/" + prototypesFilename, contentManager, spriteSheet);
                
                // Mark this level to be the designated prototype set.
                prototypes.Prototypes = prototypes;
                // Prepare the prototype set for putting to use
                prototypes.Initialize(true);
                
                level.Prototypes = prototypes;
                
            }
            return level;
        }

        /// Creates a new Level from the specified file, using the given ContentManager.
        /// The Level's Items will be initialized using their corresponding prototype from
        /// the given Level prototypes. 
        public static Level FromFile(String filename, ContentManager contentManager, SpriteSheet spriteSheet, Level prototypes)
        {
            // The "Prototypes" property is not read on this path, and the level is not
            // initialized.
            Level level = ReadLevelFile(filename, contentManager, spriteSheet);
            level.Prototypes = prototypes;
            return level;
        }

        /// Helper function, which reads a Gleed2D level and also loads
        /// all the other relevant content specified.
        private static Level ReadLevelFile(String filename, ContentManager contentManager, SpriteSheet spriteSheet)
        {
            // Read the level and the XML
            FileStream fs = File.OpenRead(filename);
            XmlSerializer serializer = new XmlSerializer(typeof (Level));
            Level level = (Level) serializer.Deserialize(fs);
            fs.Close();

            level.SpriteSheet = spriteSheet;

            // Restore item custom properties now for level ...
            level.CustomProperties.RestoreItemAssociations(level);

            // ... layers
            foreach (Layer layer in level.Layers)
            {
                // Back references are not serialized and must be set before items load or resolve
                // properties.
                layer.Level = level;
                layer.CustomProperties.RestoreItemAssociations(level);

                // ... and items
                for (int i = 0; i < layer.Items.Count; i++)
                {
                    Item item = layer.Items[i];
                    item.Layer = layer;
                    item.CustomProperties.RestoreItemAssociations(level);
                    item.Load(contentManager);
                }
            }

            return level;
        }

        /// <summary>
        /// Returns the first match in layer order, or null.
        /// </summary>
        public Item GetItemByName(String name)
        {
            for (int i = 0; i < Layers.Count; i++)
            {
                Layer layer = Layers[i];
                for (int j = 0; j < layer.Items.Count; ++j)
                {
                    Item item = layer.Items[j];
                    if (item.Name == name)
                        return item;
                }
            }

            return null;
        }

        public Layer GetLayerByName(String name)
        {
            for (int i = 0; i < Layers.Count; i++)
            {
                Layer layer = Layers[i];
                if (layer.Name == name)
                    return layer;
            }

            return null;
        }

        /// <summary>
        /// Gets or sets the gameplay object for this level
        /// </summary>
        [XmlIgnore]
        public IGameplay Gameplay { get; set; }


        /// <summary>
        /// Initializes the level and its layers if necessary.
        /// </summary>
        public void Initialize()
        {
            Initialize(false);
        }
        
        public void Initialize(bool prototypeMode)
        {
            // Layers are initialized before the controller is created, so the controller sees
            // items that are ready.
            for (int i = 0; i < Layers.Count; i++)
            {
                Layer layer = Layers[i];
                layer.Initialize(this, prototypeMode);
            }

            // Initialize the controller
            String controllerTypeName;
            if (!prototypeMode && CustomProperties.TryGetCustomProperty("Controller", out controllerTypeName))
            {
                Controller = LevelController.CreateInstance(controllerTypeName, this);
            }
        }

        /// <summary>Updates the level.</summary>
        public void Update(float elapsedTime)
        {
            if (Controller != null)
                Controller.Update(elapsedTime);

            // Get the count out here. If we update a layer that
            // adds more layers, we're going to crash the enumerator.
            int count = Layers.Count;
            for (int i = 0; i < count; i++)
            {
                Layer layer = Layers[i];
                layer.Update(elapsedTime);
            }
        }

        /// <summary>Handles input for the level.</summary>
        public void HandleInput(InputState input, PlayerIndex? controllingPlayer, float elapsedTime)
        {
            if (Controller != null)
                Controller.HandleInput(input, controllingPlayer, elapsedTime);

            int count = Layers.Count;
            for (int i = 0; i < count; i++)
            {
                Layer layer = Layers[i];
                layer.HandleInput(input, controllingPlayer, elapsedTime);
            }
        }

        public T GetCustomProperty<T>(String propertyName)
        {
            T value;
            // A missing property gives default(T), for example null for a string or 0 for a float.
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

        public override String ToString()
        {
            return base.ToString() + " " + Name;
        }

        /// <summary>
        /// Per-level counter starting at 1; it is separate from the static counter in Layer.
        /// </summary>
        public int NextId()
        {
            return ++counter;
        }
    }
}
