// Stand-in for the Unity engine: 2D and 3D colliders with their world bounds and outlines, Collision2D and ContactPoint2D (not the engine; the 2D colliders are simulated in Simulation.cs).
using System;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public bool isTrigger { get; set; }
        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

        // The world-space axis-aligned bounds (z is the transform's z); empty while the collider is disabled or inactive, as in Unity.
        public Bounds bounds { get { return enabled && gameObject.activeInHierarchy ? WorldBounds() : default(Bounds); } }

        internal virtual Bounds WorldBounds() { return new Bounds(transform.position, Vector3.zero); }

        // The outline in the collider's own local space, for the simulation; null for no shape.
        internal virtual Vector2[] LocalCorners() { return null; }

        // Axis-aligned bounds of local points taken through the transform.
        internal Bounds BoundsOf(params Vector2[] localPoints)
        {
            float minX = float.PositiveInfinity, minY = float.PositiveInfinity, maxX = float.NegativeInfinity, maxY = float.NegativeInfinity;
            foreach (Vector2 local in localPoints)
            {
                Vector3 p = transform.TransformPoint(new Vector3(local.x, local.y, 0f));
                minX = Math.Min(minX, p.x);
                minY = Math.Min(minY, p.y);
                maxX = Math.Max(maxX, p.x);
                maxY = Math.Max(maxY, p.y);
            }
            return new Bounds(new Vector3((minX + maxX) * 0.5f, (minY + maxY) * 0.5f, transform.position.z), new Vector3(maxX - minX, maxY - minY, 0f));
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);

        internal override Bounds WorldBounds() { return BoundsOf(LocalCorners()); }

        internal override Vector2[] LocalCorners()
        {
            float hx = size.x * 0.5f, hy = size.y * 0.5f;
            return new[] {
                new Vector2(offset.x - hx, offset.y - hy), new Vector2(offset.x + hx, offset.y - hy),
                new Vector2(offset.x + hx, offset.y + hy), new Vector2(offset.x - hx, offset.y + hy) };
        }
    }

    public class Collider : Component { }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);
    }

    // The simulation builds one for each script of a colliding pair (OnCollisionEnter2D, OnCollisionStay2D).
    public class Collision2D
    {
        public Collision2D(Collider2D collider, Vector2 relativeVelocity, params ContactPoint2D[] contacts)
        {
            this.collider = collider;
            this.relativeVelocity = relativeVelocity;
            this.contacts = contacts ?? new ContactPoint2D[0];
        }

        public Collider2D collider { get; }
        public Rigidbody2D rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        // As Unity: the incoming object is its Rigidbody2D's, or the collider's own where it has none.
        public GameObject gameObject { get { return rigidbody != null ? rigidbody.gameObject : collider != null ? collider.gameObject : null; } }
        public ContactPoint2D[] contacts { get; }
        public Vector2 relativeVelocity { get; }
    }

    // collider is the incoming (other) object's collider; otherCollider is the receiving object's own.
    public struct ContactPoint2D
    {
        public ContactPoint2D(Vector2 point, Vector2 normal, Collider2D collider, Collider2D otherCollider)
        {
            this.point = point;
            this.normal = normal;
            this.collider = collider;
            this.otherCollider = otherCollider;
        }

        public Vector2 point { get; }
        public Vector2 normal { get; }
        public Collider2D collider { get; }
        public Collider2D otherCollider { get; }
    }
}
