/*
 * A script whose every Run sets the item named by the attached item's "Item" custom property
 * inactive; that reference is read once, in Initialize.
 */
using Astralia.Gleed2D;
using Astralia.Scripting;

namespace Astralia.Scripts
{
    public sealed class DeactivateItem : Script
    {
        private Item activeItem;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);
            activeItem = Item.GetCustomProperty<Item>("Item");
        }

        public override void Run(float elapsedTime)
        {
            activeItem.Active = false;
        }
    }
}
