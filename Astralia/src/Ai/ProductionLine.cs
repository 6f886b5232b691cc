/*
 * Turns a queue of item prototypes into items over time, paying for each from the owner's materia
 * before building it. Update is called every frame: it takes the head of ProductionQueue once the
 * owner can afford it, runs the production timer for that prototype's time, and then fetches a
 * finished item from the pool under the owner's faction. The owner's controller must implement
 * IMateriaAware, because both Update and CancelCurrent cast it to that interface. Listeners learn
 * of each finished item through OnProductionComplete, and through OnProductionLineEmpty when the
 * last queued item is done.
 */
using System.Collections.Generic;
using Astralia.Attributes;
using Astralia.Controllers;
using Astralia.Gleed2D;
using Astralia.Misc;
using Toolkit;

namespace Astralia.Ai
{
    public sealed class ProductionLine : IFactionAware
    {
        public delegate void ProductionCompleteEventHandler(Item item);

        public delegate void ProductionLineEmptyEventHandler();

        private readonly Item owner;
        /// <summary>
        /// Prototypes waiting to be built, in order; the head stays here until its cost is paid, so
        /// items behind it wait even if they are cheaper.
        /// </summary>
        public readonly Queue<Layer> ProductionQueue = new Queue<Layer>();
        private readonly Timer productionTimer = new Timer();
        public bool Active;
        /// <summary>
        /// Non-null only while an item has been paid for and is being built; null means the line is
        /// idle or waiting for materia.
        /// </summary>
        private Layer currentProductionPrototype;

        public Layer CurrentPrototype
        {
            get
            {
                return currentProductionPrototype;
            }
        }

        public ProductionLine(Item owner)
        {
            this.owner = owner;
            FactionAttribute = new FactionAttribute(owner);
        }

        public float CurrentItemProgress
        {
            get
            {
                return productionTimer.PercentComplete;
            }
        }

        public FactionAttribute FactionAttribute { get; private set; }

        public event ProductionCompleteEventHandler OnProductionComplete;

        public event ProductionLineEmptyEventHandler OnProductionLineEmpty;

        public void Update(float elapsedTime)
        {
            if (!Active)
            {
                return;
            }

            if (ProductionQueue.Count == 0 && currentProductionPrototype == null)
            {
                //production queue is empty, we have nothing to do
                return;
            }

            if (currentProductionPrototype == null) //и ничего не производим
            {
                var materiaAware = (IMateriaAware)owner.Controller;

                // Only peeked at first, so an unaffordable prototype remains at the head of the
                // queue and is tried again next frame.
                currentProductionPrototype = ProductionQueue.Peek();

                var time = currentProductionPrototype.GetCustomProperty<float>("ProductionTime");
                var cost = currentProductionPrototype.GetCustomProperty<float>("MateriaCost");
                //если у нас достаточно материи для производства этого юнита...
                if (materiaAware.MateriaAttribute.Amount >= cost)
                {
                    ProductionQueue.Dequeue();

                    // For example, with Amount 100 and a MateriaCost of 30, Amount drops to 70 and
                    // the timer starts for that prototype's ProductionTime.
                    materiaAware.MateriaAttribute.Amount -= cost;

                    productionTimer.Start(time);
                }
                else
                {
                    //просто ждем пока у нас не появится достаточно материи
                    //we'll be dequeing in the next frame
                    currentProductionPrototype = null;
                }
            }

            // When the item could not be afforded nothing is made; the idle timer only runs on.
            productionTimer.Update(elapsedTime);
            if (productionTimer.IsReady && currentProductionPrototype != null)
            {
                // A null result leaves the prototype current, so it is tried again after the timer
                // restarts.
                var item = CreateItem(currentProductionPrototype);

                if (item != null)
                {
                    OnProductionComplete(item);
                    currentProductionPrototype = null;

                    // Checked only after a successful build, so the empty event fires once, when
                    // the last queued item finishes.
                    if (ProductionQueue.Count == 0 && OnProductionLineEmpty != null)
                    {
                        OnProductionLineEmpty();
                    }
                }
                else //I guess, there were no more room for new items, so retry
                {
                    productionTimer.Restart();
                }
            }
        }

        /// <summary>
        /// Refunds the full cost of the item being built and drops it; the timer is not touched,
        /// and the next Update peeks the queue again.
        /// </summary>
        public void CancelCurrent()
        {
            if (currentProductionPrototype == null) //либо еще не начали строить, либо уже построили
            {
                return;
            }

            var cost = currentProductionPrototype.GetCustomProperty<float>("MateriaCost");

            var materiaAware = (IMateriaAware)this.owner.Controller;
            materiaAware.MateriaAttribute.Amount += cost;

            currentProductionPrototype = null;
        }

        public Item CreateItem(Layer prototype)
        {
            // Fetches an instance from the shared pool under this line's faction; this may be
            // null, and Update then retries.
            return ItemPool.FetchItem(prototype, FactionAttribute.Faction);
        }

        public void Restart()
        {
            productionTimer.Restart();
        }
    }
}
