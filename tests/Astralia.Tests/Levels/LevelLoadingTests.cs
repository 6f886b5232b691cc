/*
 * Writes an XML level to a temporary folder and loads it with the game's loader against the
 * prototype set from LevelFiles. The tests then check how custom properties read back as typed
 * values, how items made from a prototype layer get their own copies, how ItemPool hands out and
 * takes back items, and how a level loads with no prototype set. Each test object gets its own
 * folder, created in the constructor and removed with its contents in Dispose, and its own freshly
 * loaded prototypes.
 */
using System;
using System.IO;
using Astralia.Ai;
using Astralia.Gleed2D;
using Astralia.Misc;
using Astralia.Weapons;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Astralia.Tests.Levels
{
    public class LevelLoadingTests : IDisposable
    {
        /// <summary>
        /// Property values are stored as text, typed or not, and the tests read the same text as
        /// int, float, enum, Vector2, Color or item. An Item property holds the name of another
        /// item in the level, and $null$ names none. Gun gets its missing properties from the
        /// Blaster prototype layer, and its Faction names the HumanFaction item.
        /// </summary>
        private const string LevelXml = @"<?xml version=""1.0"" encoding=""utf-8""?>
<Level xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" Name=""Test"" Visible=""true"">
  <CustomProperties>
    <Property Name=""Title"" Type=""string"" Description=""""><string>Test level</string></Property>
  </CustomProperties>
  <Layers>
    <Layer Name=""Factions"" Visible=""false"">
      <CustomProperties />
      <Items>
        <Item xsi:type=""CircleItem"" Name=""HumanFaction"" Visible=""false"">
          <Position><X>0</X><Y>0</Y></Position>
          <CustomProperties>
            <Property Name=""Controller"" Type=""string"" Description=""""><string>Ai.Faction</string></Property>
            <Property Name=""DifficultyFactor"" Type=""string"" Description=""""><string>1.5</string></Property>
          </CustomProperties>
          <Radius>10</Radius>
          <FillColor><R>64</R><G>128</G><B>255</B><A>255</A></FillColor>
        </Item>
      </Items>
    </Layer>
    <Layer Name=""World"" Visible=""true"">
      <CustomProperties>
        <Property Name=""Controller"" Type=""string"" Description=""""><string>Physics.WorldPhysics</string></Property>
      </CustomProperties>
      <Items>
        <Item xsi:type=""TextureItem"" Name=""Gun"" Visible=""true"">
          <Position><X>100</X><Y>50</Y></Position>
          <CustomProperties>
            <Property Name=""Prototype"" Type=""string"" Description=""""><string>Blaster</string></Property>
            <Property Name=""Faction"" Type=""Item"" Description="""">HumanFaction</Property>
            <Property Name=""FiringDelay"" Type=""string"" Description=""""><string>0.5</string></Property>
          </CustomProperties>
          <asset_name>Weapon</asset_name>
          <Rotation>0</Rotation>
          <Origin><X>8</X><Y>8</Y></Origin>
          <Scale><X>1</X><Y>1</Y></Scale>
          <TintColor><R>255</R><G>255</G><B>255</B><A>255</A></TintColor>
        </Item>
        <Item xsi:type=""RectangleItem"" Name=""Probe"" Visible=""false"">
          <Position><X>0</X><Y>0</Y></Position>
          <CustomProperties>
            <Property Name=""Count"" Type=""string"" Description=""""><string>3</string></Property>
            <Property Name=""Speed"" Type=""string"" Description=""""><string>2.5</string></Property>
            <Property Name=""Armed"" Type=""bool"" Description=""""><boolean>true</boolean></Property>
            <Property Name=""Offset"" Type=""Vector2"" Description=""""><Vector2><X>20</X><Y>-4</Y></Vector2></Property>
            <Property Name=""TextColor"" Type=""Color"" Description=""""><Color><R>255</R><G>200</G><B>0</B><A>128</A></Color></Property>
            <Property Name=""Partner"" Type=""Item"" Description=""the gun"">Gun</Property>
            <Property Name=""Nobody"" Type=""Item"" Description="""">$null$</Property>
            <Property Name=""KeyShortcut"" Type=""string"" Description=""""><string>D2</string></Property>
            <Property Name=""TriggerShortcut"" Type=""string"" Description=""""><string>LeftShoulder</string></Property>
            <Property Name=""Mode"" Type=""string"" Description=""""><string>GamePad</string></Property>
          </CustomProperties>
          <Width>200</Width>
          <Height>20</Height>
          <FillColor><R>255</R><G>255</G><B>255</B><A>255</A></FillColor>
        </Item>
      </Items>
    </Layer>
  </Layers>
</Level>";

        /// <summary>
        /// A new GUID per instance, and xUnit makes one instance per test, so each test writes into
        /// a folder that no other test uses.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "AstraliaLevels" + Guid.NewGuid().ToString("N"));
        private readonly Level prototypes = LevelFiles.LoadPrototypes();

        public LevelLoadingTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// As AstraliaStoryScreen: the level is read with the shared prototypes, then initialized.
        /// </summary>
        private Level LoadLevel(string xml)
        {
            // Every call writes over the same Level.xml. The prototypes passed here let Prototype
            // properties resolve, and the caller must still call Initialize.
            string file = Path.Combine(folder, "Level.xml");
            File.WriteAllText(file, xml);
            return Level.FromFile(file, LevelFiles.Content, LevelFiles.SpriteSheet(), prototypes);
        }

        [Fact]
        public void PropertiesReadAsTheTypesTheCodeAsksFor()
        {
            Level level = LoadLevel(LevelXml);
            level.Initialize();
            Item probe = level.GetItemByName("Probe");

            Assert.Equal("Test level", level.GetCustomProperty<string>("Title"));
            // "3" is a string property read as int; "2.5" is likewise read as float.
            Assert.Equal(3, probe.GetCustomProperty<int>("Count"));
            Assert.Equal(2.5f, probe.GetCustomProperty<float>("Speed"));
            Assert.True(probe.GetCustomProperty<bool>("Armed"));
            Assert.Equal(new Vector2(20, -4), probe.GetCustomProperty<Vector2>("Offset"));
            Assert.Equal(new Color(255, 200, 0, 128), probe.GetCustomProperty<Color>("TextColor"));
            // An Item property resolves to the very item of that name in the level.
            Assert.Same(level.GetItemByName("Gun"), probe.GetCustomProperty<Item>("Partner"));
            Assert.Null(probe.GetCustomProperty<Item>("Nobody"));
            // Asking for the same item as a CircleItem yields null rather than throwing, since Gun
            // is a texture item.
            Assert.Null(probe.GetCustomProperty<CircleItem>("Partner"));
            // Enum values parse from their names, here D2 to Keys.D2, and the same holds for
            // Buttons and ControllerMode; the CustomProperties dictionary answers the same as the
            // item.
            Assert.Equal(Keys.D2, probe.GetCustomProperty<Keys>("KeyShortcut"));
            Assert.Equal(Buttons.LeftShoulder, probe.CustomProperties.GetCustomProperty<Buttons>("TriggerShortcut"));
            Assert.Equal(ControllerMode.GamePad, probe.GetCustomProperty<ControllerMode>("Mode"));

            // Absent: the default, or default(T) without one.
            Assert.Equal(0f, probe.GetCustomProperty<float>("Hp"));
            Assert.Null(probe.GetCustomProperty<string>("Font"));
            Assert.Equal(50, probe.GetCustomProperty("PreallocateCount", 50));
            Assert.True(probe.GetCustomProperty("Active", true));
            int count;
            Assert.False(probe.TryGetCustomProperty("Missing", out count));
            // The property is present, so the default 9 is ignored, and the call reports true with
            // the stored 3.
            Assert.True(probe.CustomProperties.TryGetCustomProperty("Count", out count, 9));
            Assert.Equal(3, count);

            // A value set at run time replaces the text and is read back as it is.
            probe.SetCustomProperty("KeyShortcut", Keys.E);
            // Probe has no DifficultyFactor in the file, so setting one adds it.
            probe.SetCustomProperty("DifficultyFactor", 0.8f);
            Assert.Equal(Keys.E, probe.GetCustomProperty<Keys>("KeyShortcut"));
            Assert.Equal(0.8f, probe.GetCustomProperty<float>("DifficultyFactor"));

            // Text that is not a number, here "GamePad", throws FormatException when read as
            // float.
            Assert.Throws<FormatException>(() => probe.GetCustomProperty<float>("Mode"));
        }

        [Fact]
        public void ItemsFromAPrototypeGetTheirOwnCopiesOfItsProperties()
        {
            Level level = LoadLevel(LevelXml);
            level.Initialize();
            Layer blaster = prototypes.GetLayerByName("Blaster");
            Item template = blaster.GetCustomProperty<Item>("Item");
            Item muzzle = blaster.GetCustomProperty<Item>("ProjectileSpawnPoint");
            // The faction object is the controller of the HumanFaction item, which Gun's Faction
            // property names.
            var faction = (Faction) level.GetItemByName("HumanFaction").Controller;

            // A level item: its own values win, the rest comes from the prototype layer.
            Item gun = level.GetItemByName("Gun");
            var weapon = (ProjectileWeapon) gun.Controller;
            Assert.Equal("Blaster", weapon.WeaponType);
            Assert.Same(faction, weapon.FactionAttribute.Faction);
            // 0.5 comes from Gun itself; Gun lacks ProjectilePrototype, so "Shot" comes from the
            // Blaster layer.
            Assert.Equal(0.5f, gun.GetCustomProperty<float>("FiringDelay"));
            Assert.Equal("Shot", gun.GetCustomProperty<string>("ProjectilePrototype"));
            // Gun's Prototype text "Blaster", read as a Layer, gives the prototype layer itself.
            Assert.Same(blaster, gun.GetCustomProperty<Layer>("Prototype"));

            // Items made in play: fresh names, own positions and helper points.
            Item first = Layer.CreateItemFromPrototype(blaster, faction, new Vector2(5, 6));
            // A null faction leaves the weapon without one, and each new item takes the position
            // it was given.
            Item second = Layer.CreateItemFromPrototype(blaster, null, Vector2.Zero);
            Assert.NotEqual(first.Name, second.Name);
            Assert.Equal(new Vector2(5, 6), first.Position);
            Assert.Same(faction, ((ProjectileWeapon) first.Controller).FactionAttribute.Faction);
            Assert.Null(((ProjectileWeapon) second.Controller).FactionAttribute.Faction);
            Item firstMuzzle = first.GetCustomProperty<Item>("ProjectileSpawnPoint");
            // Each copy gets its own spawn point item, distinct from the template's and from the
            // other copy's.
            Assert.NotSame(muzzle, firstMuzzle);
            Assert.NotSame(firstMuzzle, second.GetCustomProperty<Item>("ProjectileSpawnPoint"));
            firstMuzzle.Position = new Vector2(99, 99);
            // Moving the copy's spawn point leaves the template's where it was, at (12, 0).
            Assert.Equal(new Vector2(12, 0), muzzle.Position);

            // The template keeps its prototype name; copies got the layer.
            Assert.Equal("Blaster", template.GetCustomProperty<string>("Prototype"));
            Assert.Null(template.GetCustomProperty<Layer>("Prototype"));
            Assert.Same(blaster, first.GetCustomProperty<Layer>("Prototype"));
            Assert.Equal(Vector2.Zero, template.Position);
        }

        [Fact]
        public void PooledItemsAreReusedWithTheFactionTheyAreFetchedFor()
        {
            Level level = LoadLevel(LevelXml);
            level.Initialize();
            var faction = (Faction) level.GetItemByName("HumanFaction").Controller;
            Layer blaster = prototypes.GetLayerByName("Blaster");
            // Two Blaster items are made ahead of time, and the pool hands out only those.
            ItemPool.Preallocate(blaster, 2);

            // The scale is zeroed on this item so that the check after release and refetch can
            // show it back at one.
            Item first = ItemPool.FetchItem(blaster, faction);
            ((TextureItem) first).Scale = Vector2.Zero;
            Item second = ItemPool.FetchItem(blaster, null);
            Assert.NotSame(first, second);
            Assert.Same(faction, ((ProjectileWeapon) first.Controller).FactionAttribute.Faction);
            // Both made items are out, so a third fetch returns null instead of making another.
            Assert.Null(ItemPool.FetchItem(blaster, faction));

            // Release clears the weapon's faction; the next fetch gives back the same item with
            // the faction asked for.
            ItemPool.ReleaseItem(first);
            Assert.Null(((ProjectileWeapon) first.Controller).FactionAttribute.Faction);
            Assert.Same(first, ItemPool.FetchItem(blaster, faction));
            Assert.Same(faction, ((ProjectileWeapon) first.Controller).FactionAttribute.Faction);
            Assert.Equal(Vector2.One, ((TextureItem) first).Scale);

            // A larger preallocation after two items were made adds only the items still missing.
            ItemPool.Preallocate(blaster, 4);
            // Four are wanted and two exist, so two more are made; after fetching them the pool is
            // empty again.
            Assert.NotNull(ItemPool.FetchItem(blaster, null));
            Assert.NotNull(ItemPool.FetchItem(blaster, null));
            Assert.Null(ItemPool.FetchItem(blaster, null));
        }

        [Fact]
        public void ALevelReadWithoutAPrototypeSetLoadsAndItsItemsKeepTheirShapes()
        {
            string file = Path.Combine(folder, "Level.xml");
            File.WriteAllText(file, LevelXml);
            // No prototype set is passed here, unlike in LoadLevel.
            Level level = Level.FromFile(file, LevelFiles.Content, LevelFiles.SpriteSheet());
            level.Initialize();

            // The gun's prototype name is ignored, as no set holds it.
            Item gun = level.GetItemByName("Gun");
            // Without the set, Gun has no controller.
            Assert.Null(gun.Controller);
            // A circle's bounds are those of its radius.
            Assert.Equal(new Rectangle(-10, -10, 20, 20), level.GetItemByName("HumanFaction").Rect);

            // Back from world to local on a turned item.
            gun.Rotation = MathHelper.PiOver2;
            Vector2 local = new Vector2(12, 3), world;
            // After a quarter turn the round trip must still give back (12, 3); the last argument
            // of Assert.Equal compares to three decimal places.
            gun.LocalToWorld(ref local, out world);
            Vector2 back = gun.WorldToLocal(ref world);
            Assert.Equal(12, back.X, 3);
            Assert.Equal(3, back.Y, 3);
        }
    }
}
