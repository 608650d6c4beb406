// Stand-in for the Unity engine: Rigidbody2D and the 2D joints, which store their values (not the engine; no simulation, forces are not applied, a joint's reaction is zero).
namespace UnityEngine
{
    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float mass { get; set; } = 1f;
        public float gravityScale { get; set; } = 1f;
        public bool isKinematic { get; set; }

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) { }
        public void AddRelativeForce(Vector2 relativeForce, ForceMode2D mode = ForceMode2D.Force) { }
        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force) { }
    }

    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody { get; set; }
        public bool enableCollision { get; set; }

        public Vector2 GetReactionForce(float timeStep) { return Vector2.zero; }
        public float GetReactionTorque(float timeStep) { return 0f; }
    }

    public class AnchoredJoint2D : Joint2D
    {
        public Vector2 anchor { get; set; }
        public Vector2 connectedAnchor { get; set; }
    }

    public class HingeJoint2D : AnchoredJoint2D
    {
        public bool useLimits { get; set; }
        public JointAngleLimits2D limits { get; set; }
        public bool useMotor { get; set; }
        public JointMotor2D motor { get; set; }
        // Nothing turns by itself, so the joint stays at its reference angle.
        public float jointAngle { get { return 0f; } }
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
