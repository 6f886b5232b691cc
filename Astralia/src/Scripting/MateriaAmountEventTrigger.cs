/*
 * Starts the script once the materia amount of the item named by "TriggerItem" reaches
 * "TriggerAmount". The amount is checked in every update until the script starts, and base.Update
 * runs every frame whether or not the script has started.
 */
using Astralia.Controllers;
using Astralia.Gleed2D;
using Microsoft.Xna.Framework;
using Toolkit.GameStates;
using Astralia.Misc;

using Astralia.Ai;
using Astralia.Attributes;

namespace Astralia.Scripting
{
    /// <summary>
    /// Starts executing the script once the trigger item has enough materia.
    /// </summary>
    public class MateriaAmountEventTrigger : EventEngine
    {

        #region Fields
        private float triggerAmount;
        private Item triggerItem;
        #endregion




        #region Initialization

        protected override void Initialize(Item item)
        {
            base.Initialize(item);

            triggerItem = item.GetCustomProperty<Item>("TriggerItem");
            // A missing TriggerAmount reads as 0.
            triggerAmount = item.GetCustomProperty<float>("TriggerAmount");
        }

        #endregion


        #region Update

        public override void Update(float elapsedTime)
        {
            if (!Started)
            {
                // The trigger item's controller must implement IMateriaAware, or this cast throws
                // InvalidCastException.
                IMateriaAware materiaAware = (IMateriaAware) triggerItem.Controller;
                MateriaAttribute materiaAttribute = materiaAware.MateriaAttribute;
                if (materiaAttribute.Amount >= triggerAmount)
                    Start();
            }

            base.Update(elapsedTime);
        }

        #endregion
    }
}
