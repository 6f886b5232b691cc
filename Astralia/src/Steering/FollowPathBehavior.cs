namespace Astralia.Steering
{
    using System.Collections.Generic;

    using Astralia.Gleed2D;
    using Astralia.Physics;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// Seeks each point of the path in turn; at the end it loops or sets Arrived.
    /// </summary>
    public class FollowPathBehavior : Behavior
    {
        #region Constants and Fields

        public bool Arrived;

        private readonly List<Vector2> path = new List<Vector2>(16);

        private readonly SeekBehavior seekBehavior;

        private int currentPoint;

        public bool Loop;

        /// <summary>
        /// This field should point to the item that the path is oriented around.  The path is usually adapted to local
        /// coordinates instead of world coordinates.  So I need a point of reference to transform the local vector to world.
        /// Example: Imagine that you have a path that has a heartbeat but at rotation 0 is point 'up'.  If you take that path
        /// and multiply the vector pairs by a rotation matrix you get a spiral.  However if you refer that path to the item
        /// that it revolves around the heartbeat stays.  Price to pay is that you need to filter the vectors by transforming
        /// them into world space. 
        /// </summary>
        public Item PathReferenceItem;

        #endregion

        #region Constructors and Destructors

        public FollowPathBehavior(RigidBody body)
            : base(body)
        {
            this.seekBehavior = new SeekBehavior(this.Body);

            this.currentPoint = 0;
            this.Loop = true;
            // Starts out as arrived, so it stays idle until a path is set.
            this.Arrived = true;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Copies the points and restarts from the first one, so later changes to the list passed
        /// in have no effect.
        /// </summary>
        public List<Vector2> Path
        {
            set
            {
                // Don't track the old path.
                this.Arrived = false;

                this.path.Clear();
                this.path.AddRange(value);
                currentPoint = 0;
            }
            private get
            {
                return this.path;
            }
        }

        #endregion

        #region Public Methods

        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
        }

        public override void Update(float elapsedTime, SteeringParameters steeringParameters)
        {
            base.Update(elapsedTime, steeringParameters);

            if (this.path == null || this.path.Count == 0)
            {
                return;
            }

            // Points are turned into world space on every update, so the path follows
            // PathReferenceItem as it moves.
            var pathPoint = this.path[currentPoint];
            if (PathReferenceItem != null)
            {
                PathReferenceItem.LocalToWorld(ref pathPoint, out pathPoint);
            }

            if (Arrived)
            {
                return;
            }

            // update my internal seek behavior
            this.seekBehavior.Target = pathPoint;
            this.seekBehavior.Update(elapsedTime, steeringParameters);

            // mimic thier reactions.
            this.Reaction = this.seekBehavior.Reaction;

            // calc new target when arrived at last.
            if (this.seekBehavior.Arrived)
            {
                if (currentPoint < path.Count - 1)
                {
                    currentPoint++;
                }
                else
                {
                    if (Loop)
                    {
                        currentPoint = 0;
                    }
                    else
                    {
                        this.Arrived = true;
                    }
                }
            }
        }

        #endregion
    }
}
