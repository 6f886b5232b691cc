/*
 * Loads the game's Prototypes.xml and checks each prototype layer for what the game needs when it
 * makes items from it. Each layer needs a template item that sits at the origin and names its
 * layer, and a controller class that exists in the game assembly. A bullet's controller must
 * derive from CircleBody, and property values must name items or other prototype layers that
 * exist.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using Astralia.Gleed2D;
using Astralia.Physics;
using Microsoft.Xna.Framework;
using Xunit;

namespace Astralia.Tests.Levels
{
    public class PrototypesFileTests
    {
        /// <summary>
        /// Keys whose value names another prototype layer: the four exact names, or Drop followed
        /// by digits such as Drop1; the anchors stop longer keys from matching.
        /// </summary>
        private static readonly Regex prototypeNameKey =
            new Regex(@"^(ProjectilePrototype|HomingProjectilePrototype|DronePrototype|InheritFrom|Drop\d+)$");

        /// <summary>
        /// What the game looks up by name when it makes items from the prototypes must be there:
        /// a missing name only shows when that item is first made, mid-game.
        /// </summary>
        [Fact]
        public void EveryPrototypeHasATemplateAControllerAndOnlyNamesThatExist()
        {
            Level prototypes = LevelFiles.LoadPrototypes();
            Assembly game = typeof(Level).Assembly;

            Assert.NotEmpty(prototypes.Layers);
            foreach (Layer layer in prototypes.Layers)
            {
                Item template = layer.GetCustomProperty<Item>("Item");
                Assert.Contains(template, layer.Items);
                Assert.Equal(layer.Name, template.GetCustomProperty<string>("Prototype"));
                Assert.Equal(Vector2.Zero, template.Position);

                // Controller names are relative to the Astralia namespace; GetType returns null
                // when no such class exists, and the next assert reports that with the layer name.
                Type controller = game.GetType("Astralia." + layer.GetCustomProperty<string>("Controller"));
                Assert.True(controller != null, layer.Name + " names no controller class");
                if (layer.GetCustomProperty("IsBullet", false))
                {
                    Assert.True(controller.IsSubclassOf(typeof(CircleBody)), layer.Name + " is a bullet but no CircleBody");
                }

                foreach (KeyValuePair<string, CustomProperty> pair in layer.CustomProperties)
                {
                    if (pair.Value.type == typeof(Item))
                    {
                        Assert.True(pair.Value.value != null, layer.Name + "." + pair.Key + " names no item");
                    }
                    if (prototypeNameKey.IsMatch(pair.Key))
                    {
                        AssertLayerExists(prototypes, (string) pair.Value.value);
                    }
                    if (pair.Key.StartsWith("Weapon"))
                    {
                        // The value is split at runs of non-word characters, so a value such as
                        // "Blaster Mount" gives the prototype name "Blaster" and "Mount", which
                        // must be an Item property of the same layer.
                        string[] weapon = Regex.Split((string) pair.Value.value, @"\W+");
                        AssertLayerExists(prototypes, weapon[0]);
                        Assert.NotNull(layer.GetCustomProperty<Item>(weapon[1]));
                    }
                }
            }
        }

        private static void AssertLayerExists(Level prototypes, string name)
        {
            Assert.True(prototypes.GetLayerByName(name) != null, "no prototype " + name);
        }
    }
}
