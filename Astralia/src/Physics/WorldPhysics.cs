using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Astralia.Controllers;
using Astralia.Gleed2D;
using Microsoft.Xna.Framework;
using Toolkit;

namespace Astralia.Physics
{
    /// <summary>
    /// Simulates the physical behaviour of the simulation by using a Spatial Hash, 
    /// used for simulating body collisions with a versatile algorithm on these cases:
    /// 
    /// -Lots of objects with similar sizes, 
    /// -Mix of objects moving and at rest
    /// -Time variation of collision densities
    /// -Multiple collisions per objects
    /// 
    /// However it suffers from considerable drawbacks in the general case:
    /// -Uniform grid is inadequate if the objects being simulated span a wide
    ///     range of sizes, and time is wasted either doing collision checks
    ///     between pairs of objects who are both much smaller than the cell size,
    ///     or more importantly doing collision checks between pairs in which
    ///     one or more objects spans many cells.
    /// -If some objects are really small relative to the cell size and others
    ///     really large, a Spatial Hash becomes less effective. Multiple resolution
    ///     grids are more appropriate in that situation.
    /// 
    ///     Source: http://www.gamedev.net/community/forums/topic.asp?topic_id=424662
    /// 
    /// </summary>
    public sealed class WorldPhysics : LayerController, IWorldPhysics
    {
        #region Constant and Readonly

        /// <summary>
        /// The maximum radius of a body so it can fit in the cell size.
        /// </summary>
        private const float CellSize = 2000;

        #endregion

        #region Fields

        /// <summary>
        /// Pair hashes already tested this step, so a pair sharing several cells is tested once.
        /// </summary>
        private readonly Dictionary<long, bool> collidedHashes = new Dictionary<long, bool>(256);
        
        /// <summary>
        /// To avoid re-allocing every step.
        /// </summary>
        private readonly List<Contact> contacts = new List<Contact>(256);
        /// <summary>
        /// Cell key from PairID.GetHash(cellX, cellY) to the bodies overlapping that cell; refilled
        /// each Update.
        /// </summary>
        internal readonly Dictionary<long, List<RigidBody>> SpatialHash = new Dictionary<long, List<RigidBody>>(500);
        /// <summary>
        /// Shared buffer returned by GetSpatialHashKeys; each call clears it, so a returned list is
        /// valid only until the next call.
        /// </summary>
        private readonly List<long> _getHashKeysResult = new List<long>(1024);
        /// <summary>
        /// Set of bodies already added to a GetNeighbours result, to keep the result free of
        /// duplicates.
        /// </summary>
        private readonly Dictionary<RigidBody, short> resultSet = new Dictionary<RigidBody, short>(64);
 
        /// <summary>
        /// Used as a temporary for reduce calculations inside Step.
        /// </summary>
        private Rectangle tempAabb;

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="WorldPhysics"/> class.
        /// </summary>
        public WorldPhysics()
        {
            // Relativize the world space to aggregate more bodies
            // so we can do our collision. This is a cell-relative
            // system
            const int worldSize = 20000;

            // Pre-fill the spatial hash cells covering the world space.
            int width = (int) (worldSize/CellSize) + 1;
            // 20000 / 2000 + 1 = 11, and the loops run to 11 inclusive, giving 12 by 12 = 144
            // cells.
            int height = (int) (worldSize/CellSize) + 1;

            for (int x = 0; x <= width; x++)
            {
                for (int y = 0; y <= height; y++)
                {
                    long hash = PairID.GetHash(x, y);
                    this.SpatialHash.Add(hash, new List<RigidBody>(200));
                }
            }
        }
        #endregion

        #region Public Methods

        ///<summary> </summary>
        ///<param name="elapsedTime"></param>
        public override void Update(float elapsedTime)
        {
            // Must run first: contact generation reads cells filled from this step's positions.
            FillSpatialHash();

            contacts.Clear();
            collidedHashes.Clear();

            List<Item> items = this.Layer.Items;

            int itemCount = items.Count;

            // Generate all possible contacts.
            for (int i = 0; i < itemCount; i++)
            {
                Item item = items[i];

                if (!item.Active)
                    continue;

                var body = item.Controller as RigidBody;
                if (body == null)
                    continue;


                List<long> resultHashes = GetSpatialHashKeys(body);

                int hashesCount = resultHashes.Count;
                for (int h = 0; h < hashesCount; h++)
                {
                    long key = resultHashes[h];
                    List<RigidBody> elements;

                    if (!SpatialHash.TryGetValue(key, out elements))
                        continue;

                    int elementsCount = elements.Count;
                    for (int j = 0; j < elementsCount; j++)
                    {
                        RigidBody body2 = elements[j];

                        if (body == body2)
                            continue;

                        // Skipped only when neither body's categories match the other's mask, so a
                        // one-way match still produces contacts.
                        if ((body.CollisionCategories & body2.CollidesWith) == 0 && (body2.CollisionCategories & body.CollidesWith) == 0)
                            continue;

                        int hash1, hash2;
                        int bodyHashcode = body.GetHashCode();
                        int body2Hashcode = body2.GetHashCode();

                        // Ordering the two hashes makes the pair key the same whichever body comes
                        // first.
                        if (bodyHashcode < body2Hashcode)
                        {
                            hash1 = bodyHashcode;
                            hash2 = body2Hashcode;
                        }
                        else
                        {
                            hash1 = body2Hashcode;
                            hash2 = bodyHashcode;
                        }

                        // Both hashes side by side, so different pairs give different keys.
                        long pairHashcode = ((long) hash1 << 32) | (uint) hash2;

                        // Not efficient. Better check AABB of both colliders.
                        if (collidedHashes.ContainsKey(pairHashcode))
                            continue;

                        collidedHashes[pairHashcode] = true;
                        
                        body.GenerateContacts(body2, contacts);
                    }
                }
            }

            int contactsCount = contacts.Count;
            for (int i = 0; i < contactsCount; i++)
            {
                Contact contact = contacts[i];

                RigidBody body1 = contact.Body1;
                RigidBody body2 = contact.Body2;

                // Both bodies are touched even when collision response is disabled or both are
                // walls.
                body1.Touch(body2);
                body2.Touch(body1);

                if (!body1.CollisionResponseEnabled || !body2.CollisionResponseEnabled)
                    continue;

                var wall1 = body1 as WallBody;
                var wall2 = body2 as WallBody;

                if (wall1 != null && wall2 != null)
                    continue;

                Vector2 normal = contact.Normal;
                float distance = contact.Distance;

                var circle1 = body1 as CircleBody;
                var circle2 = body2 as CircleBody;

                if (circle1 != null && wall2 != null)
                {
                    // Circle against wall moves only the circle, along the contact normal by the
                    // contact distance.
                    body1.Correction.X += normal.X * distance;
                    body1.Correction.Y += normal.Y * distance;
                }
                else if (circle2 != null && wall1 != null)
                {
                    // The normal points towards body1, the wall, so the circle moves against it.
                    body2.Correction.X -= normal.X * distance;
                    body2.Correction.Y -= normal.Y * distance;
                }
                else if (circle1 != null && circle2 != null)
                {
                    // Between two circles each body takes half the overlap, in opposite
                    // directions, so the pair ends just touching.
                    Vector2 correction = Vector2.Zero;

                    correction.X = normal.X * distance * 0.5f;
                    correction.Y = normal.Y * distance * 0.5f;

                    body1.Correction.X += correction.X;
                    body1.Correction.Y += correction.Y;

                    body2.Correction.X -= correction.X;
                    body2.Correction.Y -= correction.Y;
                }
            }

            // Process integration for all colliders.
            for (int i = 0; i < itemCount; i++)
            {
                Item item = items[i];

                RigidBody body = item.Controller as RigidBody;

                if (body != null)
                    body.Integrate(elapsedTime);
            }
        }

        /// <summary>
        /// Orders the two hashes as Update does, and mixes them into an int.
        /// </summary>
        private static int GetBodyPairHashCode(RigidBody body1, RigidBody body2)
        {
            int hash1, hash2;
            int bodyHashcode = body1.GetHashCode();
            int body2Hashcode = body2.GetHashCode();

            if (bodyHashcode < body2Hashcode)
            {
                hash1 = bodyHashcode;
                hash2 = body2Hashcode;
            }
            else
            {
                hash1 = body2Hashcode;
                hash2 = bodyHashcode;
            }

            return hash1 * 397 ^ hash2;
        }


        public List<long> GetSpatialHashKeys(RigidBody body)
        {
            this._getHashKeysResult.Clear();

            // bounding box
            var aabb = body.Item.Rect;

            // Cell range is half-open: xMax is one past the cell holding the right edge. Integer
            // division truncates toward zero, so coordinates between -2000 and 2000 all fall in
            // cell 0.
            int xMin = (int)(aabb.X / CellSize);
            int yMin = (int)(aabb.Y / CellSize);
            int xMax = (int)((aabb.X + aabb.Width) / CellSize) + 1;
            int yMax = (int)((aabb.Y + aabb.Height) / CellSize) + 1;

            for (int xx = xMin; xx < xMax; xx++)
                for (int yy = yMin; yy < yMax; yy++)
                {
                    long key = PairID.GetHash(xx, yy);

                    // Only cells already in the hash are returned, so areas outside the filled
                    // cells produce no keys.
                    if (this.SpatialHash.ContainsKey(key))
                        this._getHashKeysResult.Add(key);
                }

            return _getHashKeysResult;
        }

        /// <summary>
        /// Gets the neighbours around the radius specified.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="radius">The radius.</param>
        ///<param name="filter">A filter for retrieving a desired subset of elements only.</param>
        ///<param name="result">Elements contained inside the specified.</param>
        public void GetNeighbours(Vector2 position, float radius, Predicate1<RigidBody> filter, List<RigidBody> result)
        {
            // Square of side 2 * radius around the position; bodies are picked by cell, not by
            // true distance.
            tempAabb.X = (int)(position.X - radius);
            tempAabb.Y = (int)(position.Y - radius);
            tempAabb.Width = (int)(2f * radius);
            tempAabb.Height = (int)(2f * radius);

            // We add uniqueness to the collection
            resultSet.Clear();

            List<long> cells = this.GetSpatialHashKeys(tempAabb);

            int cellsCount = cells.Count;
            for (int i = 0; i < cellsCount; i++)
            {
                long cellCode = cells[i];
                List<RigidBody> elements;

                // Keys came from GetSpatialHashKeys, which only returns existing cells, so
                // elements is non-null.
                this.SpatialHash.TryGetValue(cellCode, out elements);

                int elementCount = elements.Count;
                for (int j = 0; j < elementCount; j++)
                {
                    RigidBody body = elements[j];

                    if (!body.Item.Active)
                        continue;

                    // Filtered-out bodies are never added to resultSet, so a body is rechecked in
                    // each cell it shares.
                    if (filter != null && !filter.Invoke(body))
                        continue;

                    if (!resultSet.ContainsKey(body))
                    {
                        resultSet.Add(body, default(short));
                        result.Add(body);
                    }
                }
            }
        }

        public void GetNeighbours(Rectangle aabb, List<RigidBody> result)
        {
            this._getHashKeysResult.Clear();

            // bounding box
            int xMin = (int)(aabb.X / CellSize);
            int yMin = (int)(aabb.Y / CellSize);
            int xMax = (int)((aabb.X + aabb.Width) / CellSize) + 1;
            int yMax = (int)((aabb.Y + aabb.Height) / CellSize) + 1;

            // bounding box - cell enumeration
            for (int xx = xMin; xx < xMax; xx++)
                for (int yy = yMin; yy < yMax; yy++)
                {

                    long key = PairID.GetHash(xx, yy);

                    if (this.SpatialHash.ContainsKey(key))
                        this._getHashKeysResult.Add(key);
                }
            
            // Duplicates are checked against this call's resultSet only, not against entries
            // already in result.
            resultSet.Clear();

            int elementsCount = this._getHashKeysResult.Count;
            for (int i = 0; i < elementsCount; i++)
            {
                long key = this._getHashKeysResult[i];
                List<RigidBody> elements;

                this.SpatialHash.TryGetValue(key, out elements);

                int elementCount = elements.Count;
                for (int j = 0; j < elementCount; j++)
                {
                    RigidBody body = elements[j];
                    if (!body.Item.Active)
                        continue;

                    if (!resultSet.ContainsKey(body))
                    {
                        resultSet.Add(body, default(short));
                        result.Add(body);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the spatial hash to prepare for the physics integration.
        /// </summary>
        private void FillSpatialHash()
        {
            // Clear lists to avoid allocating new memory.
            foreach (var pair in SpatialHash)
                pair.Value.Clear();

            List<Item> items = this.Layer.Items;

            int itemCount = items.Count;

            // Insert each active body into the cells it overlaps.
            for (int i = 0; i < itemCount; i++)
            {
                Item item = items[i];

                if (!item.Active)
                    continue;

                if (!(item.Controller is RigidBody))
                    continue;

                var body = (RigidBody) item.Controller;

                // Bullets are not allowed on a layer run by this controller.
                if (body.IsBullet)
                    throw new Exception("Bullets do not belong in this layer");


                // bounding box
                var aabb = item.Rect;

                int xMin = (int)(aabb.X / CellSize);
                int yMin = (int)(aabb.Y / CellSize);
                int xMax = (int)((aabb.X + aabb.Width) / CellSize) + 1;
                int yMax = (int)((aabb.Y + aabb.Height) / CellSize) + 1;

                // bounding box - cell enumeration
                for (int xx = xMin; xx < xMax; xx++)
                    for (int yy = yMin; yy < yMax; yy++)
                    {
                        long key = PairID.GetHash(xx, yy);
                        List<RigidBody> elements;

                        // Cells outside the pre-filled grid are created on demand and kept
                        // afterwards.
                        if (!SpatialHash.TryGetValue(key, out elements))
                        {
                            elements = new List<RigidBody>(512);
                            SpatialHash.Add(key, elements);
                        }
                        elements.Add(body);
                    }
            }
        }

        public List<long> GetSpatialHashKeys(Rectangle aabb)
        {
            this._getHashKeysResult.Clear();

            // bounding box - cell info
            int xMin = (int)(aabb.X / CellSize);
            int yMin = (int)(aabb.Y / CellSize);
            int xMax = (int)((aabb.X + aabb.Width) / CellSize) + 1;
            int yMax = (int)((aabb.Y + aabb.Height) / CellSize) + 1;

            // bounding box - cell enumeration
            for (int xx = xMin; xx < xMax; xx++)
                for (int yy = yMin; yy < yMax; yy++)
                {
                    long key = PairID.GetHash(xx, yy);

                    if (SpatialHash.ContainsKey(key))
                        this._getHashKeysResult.Add(key);
                }

            return _getHashKeysResult;
        }

        /// <summary>
        /// Gets the neighbours inside the bounding box specified.
        /// </summary>
        /// <param name="aabb">The bounding box.</param>
        ///<param name="filter">A filter for retrieving a desired subset of elements only.</param>
        ///<param name="result">Elements contained inside the specified.</param>
        public void GetNeighbours(Rectangle aabb, Predicate1<RigidBody> filter, List<RigidBody> result)
        {

            // Cells in global space
            List<long> cells = this.GetSpatialHashKeys(aabb);

            int cellsCount = cells.Count;
            for (int i = 0; i < cellsCount; i++)
            {
                long cellCode = cells[i];
                List<RigidBody> elements;

                this.SpatialHash.TryGetValue(cellCode, out elements);

                int elementCount = elements.Count;
                for (int j = 0; j < elementCount; j++)
                {
                    RigidBody body = elements[j];

                    if (!body.Item.Active)
                        continue;

                    if ((filter != null))
                    {
                        if (!filter.Invoke(body))
                            continue;
                    }

                    // Uses a linear search of result for uniqueness, so bodies already in the list
                    // are never added again.
                    if (!result.Contains(body))
                        result.Add(body);
                }
            }
        }

        /// <summary>
        /// Used for finding the hashing key for different spaces: XY and XYZ, 2D and 3D applications
        /// respectively. Implemented with support for XY spaces and negative spaces.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct PairID
        {
            /// <summary>
            /// The two IDs with the lowerValue ID first. To compare against another pairId
            /// </summary>
            [FieldOffset(0)]
            private Int64 ID;

            /// <summary>
            /// For accessing lowValue id.
            /// </summary>
            [FieldOffset(0)]
            private int lowID;

            /// <summary>
            /// For accessing high id.
            /// </summary>
            [FieldOffset(4)]
            private int highID;

            /// <summary>
            /// Order-independent: GetId(3, 5) and GetId(5, 3) give the same value.
            /// </summary>
            public static long GetId(int id1, int id2)
            {
                // Obtain the id.
                PairID pair;
                pair.ID = 0;
                if (id1 > id2)
                {
                    pair.lowID = id2;
                    pair.highID = id1;
                }
                else
                {
                    pair.lowID = id1;
                    pair.highID = id2;
                }
                return pair.ID;
            }

            /// <summary>
            /// Order matters: value1 fills the low four bytes and value2 the high four, so (x, y)
            /// and (y, x) are separate cells. Negative values are kept exactly since the bits
            /// overlay the long.
            /// </summary>
            public static long GetHash(int value1, int value2)
            {
                // Obtain the id.
                PairID pair;
                pair.ID = 0;
                pair.lowID = value1;
                pair.highID = value2;

                return pair.ID;
            }

            /// <summary>
            /// Reverses GetHash and GetId, giving back the low and high halves.
            /// </summary>
            public static void GetIds(long id, out int id1, out int id2)
            {
                PairID pair;
                pair.lowID = 0;
                pair.highID = 0;
                pair.ID = id;
                id1 = pair.lowID;
                id2 = pair.highID;
            }
        }
        #endregion
    }
}
