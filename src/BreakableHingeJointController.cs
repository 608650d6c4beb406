using UnityEngine;

//handles breakable hinge joints
//user should implement mass and gravity control by changing these manually
public class BreakableHingeJointController : BreakableJointController {

	//how big must the joint angle be to cause a break
	public float breakAngle;
	//how quickly the joint corrects back to its original angle
	public float motorTorque;

	//should be connected with GetComponent<HingeJoint2D>() on hingejoint gameobject
	//this way we have reference to it already
	public HingeJoint2D controlledJoint;

	JointMotor2D motor;

	protected override void Start() {
		base.Start();

		//motor stays off until the joint is bent
		controlledJoint.useMotor = false;
		motor = new JointMotor2D();
	}

	/// <summary>
	/// Breaks the joint if its angle is too big, otherwise drives it back towards its original angle using the motor.
	/// </summary>
	protected override void DoFixedUpdate() {
		//break if angle too big
		if (Mathf.Abs(controlledJoint.jointAngle) > breakAngle) {
			DestroyThis();
			return;
		}

		//interpolate
		if (Mathf.Abs(controlledJoint.jointAngle) > 0.1f) {
			controlledJoint.useMotor = true;
			motor.maxMotorTorque = motorTorque * 1f;
			motor.motorSpeed = Mathf.Sign(controlledJoint.jointAngle) * -0.4f;
		} else {
			motor.maxMotorTorque = 0f;
			motor.motorSpeed = 0f;
			controlledJoint.useMotor = false;
		}
		//workaround because has no put setter
		controlledJoint.motor = motor;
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
