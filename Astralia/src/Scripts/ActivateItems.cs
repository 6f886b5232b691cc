/*
 * Turns on a list of level items each time the script runs.
 */
namespace Astralia.Scripts
{
    using System.Collections.Generic;
    using Astralia.Gleed2D;
    using Astralia.Scripting;

    public sealed class ActivateItems : Script
    {
        private List<Item> items;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);

            this.items = new List<Item>(16);

            // Collects the items named by custom properties Item0, Item1 and so on, stopping at
            // the first missing index. With Item0, Item1 and Item3 defined, only the first two are
            // used.
            for (int i = 0; true; ++i)
            {
                string elementName = "Item" + i;
                if (!this.Item.CustomProperties.ContainsKey(elementName))
                {
                    break;
                }

                this.items.Add(item.GetCustomProperty<Item>(elementName));
            }
        }

        public override void Run(float elapsedTime)
        {
            // Each run sets every listed item active again.
            for (int i = 0; i < this.items.Count; i++)
            {
                var item = this.items[i];
                item.Active = true;
            }
        }
    }
}
