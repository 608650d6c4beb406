/*
 * Breakable joint that watches a hinge joint set in the inspector, uses its reaction force and
 * does no extra per-step work.
 */
using UnityEngine;

public class BreakableJointToJointController : BreakableJointController
{
    public HingeJoint2D controlledJoint;

    protected override void DoFixedUpdate()
    {
    }

    protected override Vector3 GetReactionForce(float deltaTime)
    {
        // The deltaTime argument is ignored; Time.fixedDeltaTime gives the same value when called
        // from FixedUpdate.
        return controlledJoint.GetReactionForce(Time.fixedDeltaTime);
    }

    public override AnchoredJoint2D GetJoint()
    {
        return controlledJoint;
    }
}
