// Stand-in for the Unity engine: Rigidbody2D and the 2D joints, simulated by the Aether.Physics2D package (Simulation.cs) while they are in the scene (not the engine).
namespace UnityEngine
{
    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public class Rigidbody2D : Component
    {
        // Kept while the body is out of the simulation (a template, an inactive object); the simulated body holds it otherwise. Not copied by Instantiate, as in Unity.
        [System.NonSerialized] internal Vector2 velocityValue;

        public Vector2 velocity
        {
            get
            {
                var body = Simulation.BodyOf(this);
                return body != null ? new Vector2(body.LinearVelocity.X, body.LinearVelocity.Y) : velocityValue;
            }
            set
            {
                velocityValue = value;
                var body = Simulation.BodyOf(this);
                if (body != null)
                {
                    body.LinearVelocity = new nkast.Aether.Physics2D.Common.Vector2(value.x, value.y);
                    body.Awake = true;
                }
            }
        }
        public float mass { get; set; } = 1f;
        public float gravityScale { get; set; } = 1f;
        public bool isKinematic { get; set; }

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            var body = Simulation.BodyOf(this);
            if (body != null)
                AddForceAt(body, force, body.WorldCenter, mode);
        }

        public void AddRelativeForce(Vector2 relativeForce, ForceMode2D mode = ForceMode2D.Force)
        {
            var body = Simulation.BodyOf(this);
            if (body != null)
            {
                var world = body.GetWorldVector(new nkast.Aether.Physics2D.Common.Vector2(relativeForce.x, relativeForce.y));
                AddForceAt(body, new Vector2(world.X, world.Y), body.WorldCenter, mode);
            }
        }

        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force)
        {
            var body = Simulation.BodyOf(this);
            if (body != null)
                AddForceAt(body, force, new nkast.Aether.Physics2D.Common.Vector2(position.x, position.y), mode);
        }

        // As Unity: a force acts through the next step, an impulse changes the velocity at once; only a dynamic body takes either.
        static void AddForceAt(nkast.Aether.Physics2D.Dynamics.Body body, Vector2 force, nkast.Aether.Physics2D.Common.Vector2 point, ForceMode2D mode)
        {
            var f = new nkast.Aether.Physics2D.Common.Vector2(force.x, force.y);
            if (mode == ForceMode2D.Impulse)
                body.ApplyLinearImpulse(f, point);
            else
                body.ApplyForce(f, point);
        }
    }

    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody { get; set; }
        public bool enableCollision { get; set; }

        // Unity's reaction is the last step's impulse over timeStep, as Box2D's for an inverse step of 1 / timeStep.
        public Vector2 GetReactionForce(float timeStep)
        {
            var joint = Simulation.JointOf(this);
            if (joint == null || timeStep <= 0f)
                return Vector2.zero;
            var force = joint.GetReactionForce(1f / timeStep);
            return new Vector2(force.X, force.Y);
        }
    }

    public class AnchoredJoint2D : Joint2D
    {
        public Vector2 anchor { get; set; }
        public Vector2 connectedAnchor { get; set; }
    }

    // A revolute joint: the angles, limits and motor speed are in degrees as in Unity.
    public class HingeJoint2D : AnchoredJoint2D
    {
        public bool useLimits { get; set; }
        public JointAngleLimits2D limits { get; set; }
        public bool useMotor { get; set; }
        public JointMotor2D motor { get; set; }
        public float jointAngle
        {
            get
            {
                var joint = Simulation.JointOf(this) as nkast.Aether.Physics2D.Dynamics.Joints.RevoluteJoint;
                return joint == null ? 0f : joint.JointAngle * Mathf.Rad2Deg;
            }
        }
    }

    public struct JointAngleLimits2D
    {
        public float min { get; set; }
        public float max { get; set; }
    }

    public struct JointMotor2D
    {
        public float motorSpeed { get; set; }
        public float maxMotorTorque { get; set; }
    }
}
