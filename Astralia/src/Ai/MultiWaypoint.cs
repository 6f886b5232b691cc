/*
 * Holds a queue of five Waypoint items fetched from the pool for whatever MovingItem it is
 * attached to. On Initialize and on each OnFetch, the old waypoints are killed and a fresh set is
 * fetched.
 */
using System;
using System.Collections.Generic;
using Astralia.Controllers;
using Astralia.Gleed2D;
using Astralia.Misc;
using Astralia.Physics;
using Microsoft.Xna.Framework;

namespace Astralia.Ai
{
    public sealed class MultiWaypoint : CircleBody
    {
        private Layer waypointPrototype;
        /// <summary>
        /// Its capacity matches maxWaypointCount.
        /// </summary>
        public Queue<Item> Waypoints = new Queue<Item>(5);
        public Item MovingItem;
        private int maxWaypointCount = 5;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);
            waypointPrototype = item.Layer.Level.Prototypes.GetLayerByName("Waypoint");   
            AddWaypoints(); 
        }

        private void AddWaypoints()
        {
            // Each queued item's controller must be a Waypoint; calling Die hands it back before
            // new ones are fetched.
            foreach (var waypoint in Waypoints)
                ((Waypoint)waypoint.Controller).Die();

            Waypoints.Clear();

            for (int i = 0; i < maxWaypointCount; i++)
            {
                var waypoint = ItemPool.FetchItem(waypointPrototype, null);
                // A null result means the pool has no free waypoint items left; this throws
                // instead of keeping a shorter queue.
                if (waypoint == null)
                    throw new Exception("No waypoints left!1?!");
                Waypoints.Enqueue(waypoint);
            }
        }   

        public override void OnFetch()
        {
            // The moving item is cleared before the base reset and the new waypoints are made.
            MovingItem = null;
            base.OnFetch();
            AddWaypoints();
        }
    }
}
