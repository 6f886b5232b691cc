using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Astralia.Controllers;
using Toolkit;

namespace Astralia.Physics
{
    public abstract class RigidBody : ItemController, IAudioEmitter
    {
        public Vector2 Velocity;
        public Vector2 Correction;
        public bool IsBullet;
        public bool CollisionResponseEnabled;
        public CollisionCategory CollisionCategories;
        public CollisionCategory CollidesWith;
        public virtual void Integrate(float elapsedTime) { throw new NotImplementedException(); }
        public virtual void Touch(RigidBody otherBody) { }
        internal virtual void GenerateContacts(RigidBody otherBody, List<Contact> result) { throw new NotImplementedException(); }

        #region IAudioEmitter Members

        // Sounds come from the body's place in the plane; Forward and Up match the listener's.
        Vector3 IAudioEmitter.Position { get { return new Vector3(Item.Position, 0); } }
        Vector3 IAudioEmitter.Forward { get { return Vector3.Forward; } }
        Vector3 IAudioEmitter.Up { get { return Vector3.Up; } }
        Vector3 IAudioEmitter.Velocity { get { return new Vector3(Velocity, 0); } }

        #endregion
    }
}
