/*
 * A level script that, each time it runs, sets Active to false on every item named by its item's
 * numbered Item properties.
 */
namespace Astralia.Scripts
{
    using System.Collections.Generic;
    using Astralia.Attributes;
    using Astralia.Gleed2D;
    using Astralia.Scripting;
    using Toolkit;

    [Script]
    public sealed class DeactivateItems : Script
    {
        private List<Item> items;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);

            items = new List<Item>(16);
            int count = 0;

            // Reads numbered properties until the first gap: with Item0, Item1 and Item3 set, only
            // the first two are collected.
            while (true)
            {
                string propName = "Item" + count;

                if (!Item.CustomProperties.ContainsKey(propName))
                {
                    break;
                }

                Item otherItem = item.GetCustomProperty<Item>(propName);

                items.Add(otherItem);

                count++;
            }
        }

        public override void Run(float elapsedTime)
        {
            for (int i = 0; i < items.Count; i++)
            {
                Item otherItem = items[i];

                // Running again only repeats the assignment; this script never sets Active back to
                // true.
                otherItem.Active = false;
            }
        }
    }
}
