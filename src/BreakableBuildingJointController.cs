using UnityEngine;

//handles breakable hinge joints
//user should implement mass and gravity control by changing these manually
public class BreakableBuildingJointController : BreakableJointController {

	//how big must the joint angle be to cause a break
	public float breakAngle;
	//how quickly the joint corrects back to its original angle
	public float motorTorque;

	//should be connected with GetComponent<HingeJoint2D>() on hingejoint gameobject
	//this way we have reference to it already
	public HingeJoint2D controlledJoint;


	protected override void DoFixedUpdate() {
		// don't do anything
	}

	/// <summary>
	/// Gets the reaction force of the joint (delegate)
	/// </summary>
	/// <returns>The reaction force.</returns>
	protected override Vector3 GetReactionForce(float deltaTime) {
		return controlledJoint.GetReactionForce(Time.fixedDeltaTime);
	}

	/// <summary>
	/// Gets the controlled joint (delegate)
	/// </summary>
	/// <returns>The joint.</returns>
	public override AnchoredJoint2D GetJoint() {
		return controlledJoint;
	}

}
