using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Astralia.Controllers;
using Astralia.Gleed2D;
using Toolkit;

namespace Astralia.Physics
{
    /// <summary>
    /// A kinematic body: its controller sets Velocity, and the world's contacts add Correction to
    /// push it out of what it overlaps. There is no mass, force or spin.
    /// </summary>
    public abstract class RigidBody : ItemController, IAudioEmitter
    {
        public Vector2 Velocity;
        public Vector2 Correction;
        public bool IsBullet;
        public bool CollisionResponseEnabled;
        public CollisionCategory CollisionCategories;
        public CollisionCategory CollidesWith;

        /// <summary>
        /// The categories and mask the body has when its item names none.
        /// </summary>
        protected RigidBody(CollisionCategory collisionCategories, CollisionCategory collidesWith)
        {
            CollisionCategories = collisionCategories;
            CollidesWith = collidesWith;
        }

        /// <summary>
        /// Reads "IsBullet" (false), "CollisionResponse" (true), and "CollisionCategories" and
        /// "CollidesWith" as lists of CollisionCategory names (the kind's defaults when absent).
        /// Items made from prototypes come here while on the prototype layer, so this must not
        /// reach Item.Gameplay.
        /// </summary>
        protected override void Initialize(Item item)
        {
            base.Initialize(item);

            IsBullet = item.GetCustomProperty("IsBullet", false);
            CollisionResponseEnabled = item.GetCustomProperty("CollisionResponse", true);

            string categories;
            if (item.TryGetCustomProperty("CollisionCategories", out categories))
                CollisionCategories = categories.ToCollisionCategory();
            if (item.TryGetCustomProperty("CollidesWith", out categories))
                CollidesWith = categories.ToCollisionCategory();
        }

        /// <summary>
        /// A pooled body starts again at rest.
        /// </summary>
        public override void OnFetch()
        {
            Velocity = Vector2.Zero;
            Correction = Vector2.Zero;
        }

        /// <summary>
        /// Moves the item by its velocity and by the correction gathered from this step's
        /// contacts, then clears the correction.
        /// </summary>
        public virtual void Integrate(float elapsedTime)
        {
            Item.Position.X += Velocity.X * elapsedTime + Correction.X;
            Item.Position.Y += Velocity.Y * elapsedTime + Correction.Y;
            Correction = Vector2.Zero;
        }

        /// <summary>
        /// Called for each body this one touches, whether or not the two push each other apart.
        /// </summary>
        public virtual void Touch(RigidBody otherBody) { }

        /// <summary>
        /// Adds the contacts between this body and the other to result.
        /// </summary>
        internal virtual void GenerateContacts(RigidBody otherBody, List<Contact> result) { }

        #region IAudioEmitter Members

        // Sounds come from the body's place in the plane; Forward and Up match the listener's.
        Vector3 IAudioEmitter.Position { get { return new Vector3(Item.Position, 0); } }
        Vector3 IAudioEmitter.Forward { get { return Vector3.Forward; } }
        Vector3 IAudioEmitter.Up { get { return Vector3.Up; } }
        Vector3 IAudioEmitter.Velocity { get { return new Vector3(Velocity, 0); } }

        #endregion
    }
}
