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
    }
}
