/*
 * Base for components that watch a 2D anchored joint every physics step and remove it when its
 * reaction force is too large. Subclasses supply the joint, the force reading and any extra
 * per-step work. FixedUpdate reads the force, stores it as a share of breakForce in stressLevel,
 * and either breaks the joint through DestroyThis or calls DoFixedUpdate. A missing joint or
 * connected body also leads to DestroyThis.
 */
using UnityEngine;

public abstract class BreakableJointController : MonoBehaviour
{
    public float breakForce;

    [HideInInspector]
    public float stressLevel; // 0 - 1f

    private bool physicsEnabled;

    protected virtual void Start()
    {
        // Read once here, so later changes to defaultPhysicsEnabled do not affect an existing
        // joint.
        physicsEnabled = TogglePhysics.GetSingleton().defaultPhysicsEnabled;
    }

    void FixedUpdate()
    {
        AnchoredJoint2D joint = GetJoint();
        if (joint == null || joint.connectedBody == null)
        {
            DestroyThis();
            return;
        }
        if (physicsEnabled)
        {
            Vector3 reactionForce = GetReactionForce(Time.fixedDeltaTime);
            float force = reactionForce.magnitude;

            // Not clamped: a force of 150 against a breakForce of 100 gives 1.5.
            stressLevel = force / breakForce;

            // Breaking also needs the global allEnabled switch, which is read on every step.
            if (force > breakForce && TogglePhysics.GetSingleton().allEnabled)
            {
                DestroyThis();
            }
            else
            {
                DoFixedUpdate();
            }
        }
    }

    public void DestroyThis()
    {
        ConstructionValidator.MaybeReportInvalid(transform);
        ConnectionPoint cp = GetComponent<ConnectionPoint>();
        if (cp != null)
        {
            cp.CheckFoundationAndShouldDie(true);
        }
        // The joint goes first and then this component, so no later FixedUpdate runs for it.
        Destroy(GetJoint());
        Destroy(this);
    }

    protected abstract Vector3 GetReactionForce(float deltaTime);

    protected abstract void DoFixedUpdate();

    public abstract AnchoredJoint2D GetJoint();
}
