using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Astralia.Misc;
using Microsoft.Xna.Framework;

namespace Astralia.Gleed2D
{
    /// <summary>
    /// Custom properties by name, stored in the level file as Gleed2D writes them:
    /// &lt;Property Name="Hp" Type="string" Description=""&gt;&lt;string&gt;100&lt;/string&gt;&lt;/Property&gt;.
    /// The file types are string, bool, Vector2, Color and Item; an Item is stored as the name of
    /// an item in the same file ("$null$" for none) until RestoreItemAssociations resolves it.
    /// Numbers and enums are stored as strings and converted when they are read.
    /// </summary>
    public class Gleed2DSerializableDictionary : Dictionary<string, CustomProperty>, IXmlSerializable
    {
        private const string NullItemName = "$null$";

        private static readonly Dictionary<string, Type> fileTypes = new Dictionary<string, Type>
                                                                     {
                                                                         { "string", typeof (string) },
                                                                         { "bool", typeof (bool) },
                                                                         { "Vector2", typeof (Vector2) },
                                                                         { "Color", typeof (Color) },
                                                                         { "Item", typeof (Item) },
                                                                     };

        /// <summary>
        /// Yields default(T) when the property is absent or cannot be read as T.
        /// </summary>
        public T GetCustomProperty<T>(string name)
        {
            return GetCustomProperty(name, default(T));
        }

        public T GetCustomProperty<T>(string name, T defaultValue)
        {
            T value;
            TryGetCustomProperty(name, out value, defaultValue);
            return value;
        }

        public bool TryGetCustomProperty<T>(string name, out T value)
        {
            return TryGetCustomProperty(name, out value, default(T));
        }

        /// <summary>
        /// A value that is already a T is returned as it is. Text is read as a float or an int
        /// through ImplicitValue, or as an enum name (case-sensitive, e.g. "D2" for Keys.D2);
        /// other simple values go through Convert.ChangeType. Anything else, like the
        /// "Prototype" name asked for as a Layer, or a missing or null value, gives defaultValue
        /// and false. Text that is not a number or name of the asked type throws.
        /// </summary>
        public bool TryGetCustomProperty<T>(string name, out T value, T defaultValue)
        {
            CustomProperty property;
            object converted = TryGetValue(name, out property) ? ConvertValue(property.value, typeof (T)) : null;
            if (converted == null)
            {
                value = defaultValue;
                return false;
            }

            value = (T) converted;
            return true;
        }

        private static object ConvertValue(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;

            var text = value as string;
            if (text != null && type == typeof (float))
                return (float) new ImplicitValue(text);
            if (text != null && type == typeof (int))
                return (int) new ImplicitValue(text);
            if (text != null && type.IsEnum)
                return Enum.Parse(type, text);
            if (value is IConvertible && typeof (IConvertible).IsAssignableFrom(type) && !type.IsEnum)
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);

            return null;
        }

        /// <summary>
        /// Puts a new CustomProperty in place of any old one rather than changing the old one:
        /// copies of an item share their CustomProperty objects with the item they came from.
        /// </summary>
        public void SetCustomProperty(string name, object value)
        {
            CustomProperty old;
            string description = TryGetValue(name, out old) ? old.description : "";
            this[name] = new CustomProperty(name, value, value != null ? value.GetType() : typeof (object), description);
        }

        /// <summary>
        /// Replaces the item names read from the file with the items of that name in the level;
        /// "$null$" or a name that no item has gives null.
        /// </summary>
        public void RestoreItemAssociations(Level level)
        {
            foreach (CustomProperty property in Values)
            {
                var itemName = property.value as string;
                if (property.type == typeof (Item) && itemName != null)
                {
                    property.value = itemName == NullItemName ? null : level.GetItemByName(itemName);
                }
            }
        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            bool isEmpty = reader.IsEmptyElement;
            reader.Read();
            if (isEmpty)
                return;

            reader.MoveToContent();
            while (reader.NodeType == XmlNodeType.Element)
            {
                string typeName = reader.GetAttribute("Type");
                var property = new CustomProperty
                               {
                                   name = reader.GetAttribute("Name"),
                                   description = reader.GetAttribute("Description")
                               };
                property.type = fileTypes[typeName];

                if (property.type == typeof (Item))
                {
                    property.value = reader.ReadElementContentAsString();
                }
                else
                {
                    reader.ReadStartElement();
                    reader.MoveToContent();
                    property.value = new XmlSerializer(property.type).Deserialize(reader);
                    reader.MoveToContent();
                    reader.ReadEndElement();
                }

                this[property.name] = property;
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// The game never writes a level, so nothing is written.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
        }

        #endregion
    }
}
