/*
 * Event engine that counts a Timer built from its Time property and starts once it is ready; with
 * ShowTimer set, it links itself to the HUD's TimedTriggerIndicator.
 */
#region Using Directives

using Microsoft.Xna.Framework;
using Astralia.Gleed2D;
using Toolkit;

#endregion

namespace Astralia.Scripting
{
    public class TimedTrigger : EventEngine
    {
        public Timer Timer;
        Hud.TimedTriggerIndicator triggerIndicator;
        bool showTimer;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);
            Timer = new Timer(item.GetCustomProperty<float>("Time"));
            showTimer = item.GetCustomProperty<bool>("ShowTimer", false);
            if (showTimer)
            {
                var hud = Item.Gameplay.Hud;
                var indicator = hud.GetItemByName("TimedTriggerIndicator");
                triggerIndicator = (Hud.TimedTriggerIndicator)indicator.Controller;
            }
        }

        public override void Update(float elapsedTime)
        {
            // Takes the indicator only while active and unclaimed, so the first such trigger keeps
            // it.
            if (Item.Active && triggerIndicator != null && triggerIndicator.TimedTrigger == null)
            {
                triggerIndicator.TimedTrigger = this;
            }

            if (!Started)
            {
                // Until ready, the timer advances and the base update is skipped; Start runs on
                // the first update that finds it ready.
                if (!Timer.IsReady)
                {
                    Timer.Update(elapsedTime);
                    return;
                }
                Start();
            }
            
            base.Update(elapsedTime);
        }
    }
}
