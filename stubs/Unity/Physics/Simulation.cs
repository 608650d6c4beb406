// Stand-in for the Unity engine: the 2D physics world, handed to the Aether.Physics2D package (a port of Box2D, as Unity's own 2D physics is) (not the engine).
// Each fixed step the scene's live Rigidbody2D, Collider2D and HingeJoint2D components are matched with Aether bodies, fixtures and
// revolute joints, the transforms that code or the host moved are handed to the bodies, the world steps, the bodies' poses are
// written back into the transforms, and OnCollisionEnter2D / OnCollisionStay2D reach the scripts of both colliding objects.
using System;
using System.Collections.Generic;
using System.Linq;
using nkast.Aether.Physics2D.Collision.Shapes;
using nkast.Aether.Physics2D.Common;
using nkast.Aether.Physics2D.Dynamics;
using nkast.Aether.Physics2D.Dynamics.Contacts;
using nkast.Aether.Physics2D.Dynamics.Joints;
using AVector2 = nkast.Aether.Physics2D.Common.Vector2;
using AWorld = nkast.Aether.Physics2D.Dynamics.World;

namespace UnityEngine
{
    internal static class Simulation
    {
        // One simulated body: a Rigidbody2D's, or a static one for a collider with no Rigidbody2D.
        sealed class BodyEntry
        {
            internal Body body;
            internal Transform transform;
            internal Vector3 position;      // the transform as last handed over, to see what code or the host moved since
            internal Quaternion rotation;
            internal float mass = -1f;
            internal BodyType type;
        }

        sealed class FixtureEntry
        {
            internal Fixture fixture;
            internal BodyEntry owner;
            internal AVector2[] vertices;
            internal bool trigger;
        }

        sealed class JointEntry
        {
            internal Joint joint;
            internal BodyEntry a, b;
            internal Vector2 anchor, connectedAnchor;
            internal bool collide;
        }

        const float Friction = 0.4f;            // Unity's default physics material: friction 0.4, no bounce
        const float AngularDrag = 0.05f;        // Unity's default Rigidbody2D angular drag

        static AWorld world;
        static Body ground;                     // the world itself, for a joint with no connected body
        static readonly Dictionary<Component, BodyEntry> bodies = new Dictionary<Component, BodyEntry>();
        static readonly Dictionary<Collider2D, FixtureEntry> fixtures = new Dictionary<Collider2D, FixtureEntry>();
        static readonly Dictionary<Joint2D, JointEntry> joints = new Dictionary<Joint2D, JointEntry>();
        static readonly Dictionary<Contact, Vector2> impacts = new Dictionary<Contact, Vector2>();
        static HashSet<Tuple<Collider2D, Collider2D>> touching = new HashSet<Tuple<Collider2D, Collider2D>>();

        static AWorld TheWorld()
        {
            if (world == null)
            {
                world = new AWorld(new AVector2(Physics2D.gravity.x, Physics2D.gravity.y));
                ground = world.CreateBody(AVector2.Zero, 0f, BodyType.Static);
                // The relative velocity of a contact is taken as it begins, before the solver takes it away.
                world.ContactManager.BeginContact = contact =>
                {
                    Vector2 relative = Vector2.zero;
                    if (contact.Manifold.PointCount > 0)
                    {
                        AVector2 normal;
                        FixedArray2<AVector2> points;
                        contact.GetWorldManifold(out normal, out points);
                        AVector2 v = contact.FixtureB.Body.GetLinearVelocityFromWorldPoint(points[0]) - contact.FixtureA.Body.GetLinearVelocityFromWorldPoint(points[0]);
                        relative = new Vector2(v.X, v.Y);
                    }
                    impacts[contact] = relative;
                    return true;
                };
            }
            return world;
        }

        static bool Live(Component c)
        {
            return c != null && c.gameObjectValue.inScene && c.gameObjectValue.activeInHierarchy && (!(c is Behaviour b) || b.enabled);
        }

        /// <summary>The simulated body of a Rigidbody2D in the scene (made now if it is new), or null while it is out of the simulation.</summary>
        internal static Body BodyOf(Rigidbody2D rb)
        {
            if (!Live(rb))
                return null;
            TheWorld();
            BodyEntry entry;
            if (!bodies.TryGetValue(rb, out entry))
                entry = AddBody(rb, rb.transform, rb.isKinematic ? BodyType.Kinematic : BodyType.Dynamic);
            return entry.body;
        }

        internal static Joint JointOf(Joint2D joint)
        {
            JointEntry entry;
            return joint != null && joints.TryGetValue(joint, out entry) && Live(joint) ? entry.joint : null;
        }

        static BodyEntry AddBody(Component owner, Transform t, BodyType type)
        {
            var entry = new BodyEntry { transform = t, type = type };
            entry.body = world.CreateBody(Position(t), Angle(t), type);
            entry.body.Tag = owner;
            if (owner is Rigidbody2D rb)
            {
                // The angular drag is always the fixed default, and linear damping is never set,
                // whatever the Rigidbody2D's own settings say; Unity applies the component's
                // angularDrag and drag values.
                entry.body.AngularDamping = AngularDrag;
                entry.body.LinearVelocity = new AVector2(rb.velocityValue.x, rb.velocityValue.y);
            }
            Record(entry);
            bodies[owner] = entry;
            return entry;
        }

        static AVector2 Position(Transform t)
        {
            Vector3 p = t.position;
            return new AVector2(p.x, p.y);
        }

        // The transform's turn about z in (-pi, pi].
        static float Angle(Transform t)
        {
            float degrees = t.rotation.eulerAngles.z;
            return (degrees > 180f ? degrees - 360f : degrees) * Mathf.Deg2Rad;
        }

        // The same turn as the transform's, taken the nearest way from the body's own angle: a body's angle is not wrapped,
        // and its joints' angles and limits count from it.
        static float AngleNear(Transform t, float current)
        {
            float delta = (Angle(t) - current) % (2f * MathF.PI);
            if (delta > MathF.PI)
                delta -= 2f * MathF.PI;
            else if (delta <= -MathF.PI)
                delta += 2f * MathF.PI;
            return current + delta;
        }

        static void Record(BodyEntry entry)
        {
            entry.position = entry.transform.position;
            entry.rotation = entry.transform.rotation;
        }

        static bool Moved(BodyEntry entry)
        {
            Vector3 p = entry.transform.position;
            Quaternion q = entry.transform.rotation, r = entry.rotation;
            return p.x != entry.position.x || p.y != entry.position.y || q.x != r.x || q.y != r.y || q.z != r.z || q.w != r.w;
        }

        static void RemoveBody(Component owner)
        {
            BodyEntry entry = bodies[owner];
            bodies.Remove(owner);
            if (owner is Rigidbody2D rb)
                rb.velocityValue = new Vector2(entry.body.LinearVelocity.X, entry.body.LinearVelocity.Y);
            foreach (var pair in joints.Where(j => j.Value.a == entry || j.Value.b == entry).ToArray())
                RemoveJoint(pair.Key);
            foreach (var pair in fixtures.Where(f => f.Value.owner == entry).ToArray())
                fixtures.Remove(pair.Key);
            world.Remove(entry.body);
        }

        static void RemoveFixture(Collider2D collider)
        {
            FixtureEntry entry = fixtures[collider];
            fixtures.Remove(collider);
            entry.owner.body.Remove(entry.fixture);
            entry.owner.mass = -1f;
        }

        static void RemoveJoint(Joint2D joint)
        {
            JointEntry entry = joints[joint];
            joints.Remove(joint);
            if (entry.joint.World != null)
                world.Remove(entry.joint);
        }

        /// <summary>One fixed step: FixedUpdate has run; the bodies take the scene's state, the world steps, the transforms take the bodies' poses and the collisions are reported.</summary>
        internal static void Step(float dt)
        {
            TheWorld();
            var rigidbodies = new List<Rigidbody2D>();
            var colliders = new List<Collider2D>();
            // Only HingeJoint2D is gathered and simulated here; Unity also simulates its other
            // Joint2D kinds.
            var hinges = new List<HingeJoint2D>();
            foreach (GameObject go in World.objects)
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (Component c in go.components)
                    {
                        if (c.destroyed)
                            continue;
                        if (c is Rigidbody2D rb)
                            rigidbodies.Add(rb);
                        else if (c is Collider2D col && col.enabled)
                            colliders.Add(col);
                        else if (c is HingeJoint2D hinge && hinge.enabled)
                            hinges.Add(hinge);
                    }
            SyncBodies(rigidbodies, colliders);
            SyncFixtures(colliders);
            SyncJoints(hinges);

            Vector2 g = Physics2D.gravity;
            if (world.Gravity != new AVector2(g.x, g.y))
            {
                // A new gravity reaches the bodies at rest too.
                world.Gravity = new AVector2(g.x, g.y);
                foreach (BodyEntry entry in bodies.Values)
                    entry.body.Awake = true;
            }
            var before = new Dictionary<BodyEntry, Transform2>();
            foreach (KeyValuePair<Component, BodyEntry> pair in bodies)
            {
                Body body = pair.Value.body;
                if (pair.Key is Rigidbody2D rb && body.BodyType == BodyType.Dynamic)
                {
                    // Gravity scaled per body, as Unity's gravityScale.
                    body.IgnoreGravity = rb.gravityScale != 1f;
                    if (rb.gravityScale != 1f && rb.gravityScale != 0f)
                        body.ApplyForce(new AVector2(g.x, g.y) * (body.Mass * rb.gravityScale));
                }
                if (body.BodyType != BodyType.Static)
                    before[pair.Value] = new Transform2(body.Position, body.Rotation);
            }
            impacts.Clear();
            world.Step(dt);

            // Parents before children, so that a moved parent does not carry off a child's new pose.
            foreach (KeyValuePair<BodyEntry, Transform2> pair in before.OrderBy(p => Depth(p.Key.transform)))
            {
                BodyEntry entry = pair.Key;
                Body body = entry.body;
                if (body.World == null || entry.transform.destroyed)
                    continue;
                if (body.Position != pair.Value.position)
                {
                    Vector3 p = entry.transform.position;
                    entry.transform.position = new Vector3(body.Position.X, body.Position.Y, p.z);
                }
                if (body.Rotation != pair.Value.angle)
                {
                    Vector3 e = entry.transform.rotation.eulerAngles;
                    entry.transform.rotation = Quaternion.Euler(Near0(e.x), Near0(e.y), body.Rotation * Mathf.Rad2Deg);
                }
            }
            foreach (BodyEntry entry in before.Keys)
                if (!entry.transform.destroyed)
                    Record(entry);
            ReportCollisions();
        }

        struct Transform2
        {
            internal AVector2 position;
            internal float angle;
            internal Transform2(AVector2 position, float angle) { this.position = position; this.angle = angle; }
        }

        static float Near0(float degrees) { return Math.Abs(degrees) < 1e-3f || Math.Abs(degrees - 360f) < 1e-3f ? 0f : degrees; }

        static int Depth(Transform t)
        {
            int depth = 0;
            for (Transform p = t.parent; p != null; p = p.parent)
                depth++;
            return depth;
        }

        static void SyncBodies(List<Rigidbody2D> rigidbodies, List<Collider2D> colliders)
        {
            var live = new HashSet<Component>(rigidbodies);
            foreach (Collider2D col in colliders)
                if (col.attachedRigidbody == null)
                    live.Add(col);
            foreach (Component owner in bodies.Keys.ToArray())
                if (!live.Contains(owner))
                    RemoveBody(owner);
            foreach (Component owner in live)
            {
                var rb = owner as Rigidbody2D;
                BodyEntry entry;
                if (!bodies.TryGetValue(owner, out entry))
                    entry = AddBody(owner, owner.transform, rb == null ? BodyType.Static : rb.isKinematic ? BodyType.Kinematic : BodyType.Dynamic);
                if (rb != null)
                {
                    BodyType type = rb.isKinematic ? BodyType.Kinematic : BodyType.Dynamic;
                    if (entry.type != type)
                    {
                        entry.type = type;
                        entry.body.BodyType = type;
                        entry.body.Awake = true;
                        entry.mass = -1f;
                    }
                }
                if (Moved(entry))
                {
                    entry.body.SetTransform(Position(entry.transform), AngleNear(entry.transform, entry.body.Rotation));
                    entry.body.Awake = true;
                    Record(entry);
                }
            }
        }

        static void SyncFixtures(List<Collider2D> colliders)
        {
            var live = new HashSet<Collider2D>(colliders);
            foreach (Collider2D col in fixtures.Keys.ToArray())
                if (!live.Contains(col))
                    RemoveFixture(col);
            foreach (Collider2D col in colliders)
            {
                Rigidbody2D rb = col.attachedRigidbody;
                BodyEntry owner = bodies[rb != null ? (Component)rb : col];
                AVector2[] vertices = LocalVertices(col, owner.transform);
                FixtureEntry entry;
                if (fixtures.TryGetValue(col, out entry))
                {
                    if (entry.owner == owner && entry.trigger == col.isTrigger && Same(entry.vertices, vertices))
                        continue;
                    RemoveFixture(col);
                }
                if (vertices == null)
                    continue;
                // Every collider becomes a single polygon fixture built from its corners, whereas
                // Unity gives a CircleCollider2D a true circle shape.
                var fixture = owner.body.CreateFixture(new PolygonShape(new Vertices(vertices), 1f));
                // Every fixture takes the default material; a PhysicsMaterial2D on the collider or
                // its Rigidbody2D is not read, although Unity would use it.
                fixture.Friction = Friction;
                fixture.Restitution = 0f;
                fixture.IsSensor = col.isTrigger;
                fixture.Tag = col;
                fixtures[col] = new FixtureEntry { fixture = fixture, owner = owner, vertices = vertices, trigger = col.isTrigger };
                owner.mass = -1f;
            }
            // Unity's mass is set, not derived: the fixtures share it by area, which gives the body its rotational inertia.
            foreach (KeyValuePair<Component, BodyEntry> pair in bodies)
            {
                var rb = pair.Key as Rigidbody2D;
                BodyEntry entry = pair.Value;
                if (rb == null || entry.mass == rb.mass)
                    continue;
                entry.mass = rb.mass;
                float area = 0f;
                foreach (Fixture f in entry.body.FixtureList)
                    area += Area(((PolygonShape)f.Shape).Vertices);
                foreach (Fixture f in entry.body.FixtureList)
                    f.Shape.Density = area > 0f ? rb.mass / area : 0f;
                entry.body.ResetMassData();
                if (area <= 0f && entry.body.BodyType == BodyType.Dynamic)
                    entry.body.Mass = rb.mass;
            }
        }

        // The collider's outline in the body's frame (the body's transform without its scale); null for an empty one.
        static AVector2[] LocalVertices(Collider2D col, Transform bodyTransform)
        {
            Vector2[] corners = col.LocalCorners();
            if (corners == null)
                return null;
            Vector3 origin = bodyTransform.position;
            float angle = -Angle(bodyTransform), cos = MathF.Cos(angle), sin = MathF.Sin(angle);
            var vertices = new AVector2[corners.Length];
            for (int i = 0; i < corners.Length; i++)
            {
                Vector3 w = col.transform.TransformPoint(new Vector3(corners[i].x, corners[i].y, 0f)) - origin;
                vertices[i] = new AVector2(cos * w.x - sin * w.y, sin * w.x + cos * w.y);
            }
            return Math.Abs(Area(vertices)) > 1e-6f ? vertices : null;
        }

        static float Area(IList<AVector2> vertices)
        {
            float twice = 0f;
            for (int i = 0; i < vertices.Count; i++)
            {
                AVector2 a = vertices[i], b = vertices[(i + 1) % vertices.Count];
                twice += a.X * b.Y - b.X * a.Y;
            }
            return Math.Abs(twice) * 0.5f;
        }

        static bool Same(AVector2[] a, AVector2[] b)
        {
            if (a == null || b == null)
                return a == b;
            if (a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
                if (Math.Abs(a[i].X - b[i].X) > 1e-4f || Math.Abs(a[i].Y - b[i].Y) > 1e-4f)
                    return false;
            return true;
        }

        static void SyncJoints(List<HingeJoint2D> hinges)
        {
            var live = new HashSet<Joint2D>(hinges);
            foreach (Joint2D joint in joints.Keys.ToArray())
                if (!live.Contains(joint))
                    RemoveJoint(joint);
            foreach (HingeJoint2D hinge in hinges)
            {
                // A joint moves its own object's Rigidbody2D against the connected one, or against the world when there is none.
                Rigidbody2D own = hinge.GetComponent<Rigidbody2D>();
                Rigidbody2D other = hinge.connectedBody;
                BodyEntry a = own != null ? bodies[own] : null;
                BodyEntry b = null;
                if (!ReferenceEquals(other, null))
                    bodies.TryGetValue(other, out b);
                JointEntry entry;
                joints.TryGetValue(hinge, out entry);
                if (a == null || (!ReferenceEquals(other, null) && (b == null || other.destroyed)))
                {
                    if (entry != null)
                        RemoveJoint(hinge);
                    continue;
                }
                if (entry != null && (entry.a != a || entry.b != b || !entry.anchor.Equals(hinge.anchor) || !entry.connectedAnchor.Equals(hinge.connectedAnchor)
                    || entry.collide != hinge.enableCollision || entry.joint.World == null))
                {
                    RemoveJoint(hinge);
                    entry = null;
                }
                if (entry == null)
                {
                    // Anchors are in the local space of each object, its scale included; with no connected body the connected anchor is in world space.
                    AVector2 localA = Scaled(hinge.anchor, own.transform);
                    AVector2 localB = b == null ? new AVector2(hinge.connectedAnchor.x, hinge.connectedAnchor.y) : Scaled(hinge.connectedAnchor, other.transform);
                    var revolute = new RevoluteJoint(a.body, b == null ? ground : b.body, localA, localB, false);
                    revolute.CollideConnected = hinge.enableCollision;
                    revolute.Tag = hinge;
                    world.Add(revolute);
                    entry = new JointEntry { joint = revolute, a = a, b = b, anchor = hinge.anchor, connectedAnchor = hinge.connectedAnchor, collide = hinge.enableCollision };
                    joints[hinge] = entry;
                }
                var r = (RevoluteJoint)entry.joint;
                // Set only on a change: each setter wakes the bodies.
                if (r.LimitEnabled != hinge.useLimits)
                    r.LimitEnabled = hinge.useLimits;
                float lower = Math.Min(hinge.limits.min, hinge.limits.max) * Mathf.Deg2Rad, upper = Math.Max(hinge.limits.min, hinge.limits.max) * Mathf.Deg2Rad;
                if (r.LowerLimit != lower || r.UpperLimit != upper)
                    r.SetLimits(lower, upper);
                if (r.MotorEnabled != hinge.useMotor)
                    r.MotorEnabled = hinge.useMotor;
                float speed = hinge.motor.motorSpeed * Mathf.Deg2Rad;
                if (r.MotorSpeed != speed)
                    r.MotorSpeed = speed;
                if (r.MaxMotorTorque != hinge.motor.maxMotorTorque)
                    r.MaxMotorTorque = hinge.motor.maxMotorTorque;
            }
        }

        static AVector2 Scaled(Vector2 anchor, Transform t)
        {
            Vector3 s = t.lossyScale;
            return new AVector2(anchor.x * s.x, anchor.y * s.y);
        }

        // Enter for a pair of colliders that touch now and did not after the last step, Stay for one that still does; to the scripts of both.
        static void ReportCollisions()
        {
            var now = new HashSet<Tuple<Collider2D, Collider2D>>();
            var reports = new List<KeyValuePair<bool, Contact>>();
            foreach (Contact contact in world.ContactList)
            {
                // Contacts that involve a sensor fixture are skipped, and no OnTriggerEnter2D,
                // OnTriggerStay2D or OnTriggerExit2D is sent anywhere in this stub; Unity sends
                // those messages for trigger colliders.
                if (!contact.IsTouching || !contact.Enabled || contact.FixtureA.IsSensor || contact.FixtureB.IsSensor)
                    continue;
                var a = contact.FixtureA.Tag as Collider2D;
                var b = contact.FixtureB.Tag as Collider2D;
                if (a == null || b == null)
                    continue;
                var key = a.GetInstanceID() < b.GetInstanceID() ? Tuple.Create(a, b) : Tuple.Create(b, a);
                if (now.Add(key))
                    reports.Add(new KeyValuePair<bool, Contact>(!touching.Contains(key), contact));
            }
            // A pair that has stopped touching is simply dropped from the set and gets no message;
            // Unity sends OnCollisionExit2D to both objects in that case.
            touching = now;
            var messages = new List<Action>();
            foreach (KeyValuePair<bool, Contact> report in reports)
            {
                Contact contact = report.Value;
                var a = (Collider2D)contact.FixtureA.Tag;
                var b = (Collider2D)contact.FixtureB.Tag;
                AVector2 normal;
                FixedArray2<AVector2> points;
                contact.GetWorldManifold(out normal, out points);
                int count = contact.Manifold.PointCount;
                Vector2 relative;
                if (!impacts.TryGetValue(contact, out relative))
                {
                    AVector2 v = count > 0
                        ? contact.FixtureB.Body.GetLinearVelocityFromWorldPoint(points[0]) - contact.FixtureA.Body.GetLinearVelocityFromWorldPoint(points[0])
                        : contact.FixtureB.Body.LinearVelocity - contact.FixtureA.Body.LinearVelocity;
                    relative = new Vector2(v.X, v.Y);
                }
                var toA = new ContactPoint2D[count];
                var toB = new ContactPoint2D[count];
                for (int i = 0; i < count; i++)
                {
                    var p = new Vector2(points[i].X, points[i].Y);
                    var n = new Vector2(normal.X, normal.Y);
                    toA[i] = new ContactPoint2D(p, -n, b, a);   // the normal points from the other collider towards the receiver
                    toB[i] = new ContactPoint2D(p, n, a, b);
                }
                string message = report.Key ? "OnCollisionEnter2D" : "OnCollisionStay2D";
                var collisionA = new Collision2D(b, relative, toA);
                var collisionB = new Collision2D(a, -relative, toB);
                messages.Add(() => Send(a, message, collisionA));
                messages.Add(() => Send(b, message, collisionB));
            }
            foreach (Action send in messages)
                send();
        }

        // As Unity: to the collider's object and to its Rigidbody2D's object, to each script there, enabled or not.
        static void Send(Collider2D receiver, string message, Collision2D collision)
        {
            if (receiver.destroyed || !receiver.gameObjectValue.activeInHierarchy)
                return;
            var targets = new List<GameObject> { receiver.gameObject };
            Rigidbody2D rb = receiver.attachedRigidbody;
            if (rb != null && rb.gameObject != receiver.gameObject)
                targets.Add(rb.gameObject);
            foreach (GameObject go in targets)
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour m && !m.destroyed && m.awoken && !go.destroyed)
                        World.Call(m, message, collision);
        }

        // A fresh world, for a fresh scene.
        internal static void Reset()
        {
            world = null;
            ground = null;
            bodies.Clear();
            fixtures.Clear();
            joints.Clear();
            impacts.Clear();
            touching = new HashSet<Tuple<Collider2D, Collider2D>>();
        }
    }
}
