/*
 * Tilts this object around a pivot taken from the parent's x and y on the z=0 plane, driven by the
 * device accelerometer. Each frame it does nothing while any touch is active. Otherwise it builds
 * a target tilt from the acceleration reading and damps the current tilt toward it. It then resets
 * the local pose and applies the two rotations again, so no rotation builds up from frame to
 * frame.
 */
using UnityEngine;

public class AccelerationPanning : GameViewBehaviour
{
	public AnimationCurve horizontalScale;
	Vector3 currentTilt;
	Vector3 vel;

	public Transform follow;
	public bool panEnabled;

	public static float tiltFactor = 1;

    Vector3 lastAccel;

	void Update()
	{
		if (Input.touchCount > 0)
		{
			return;
		}

		Vector3 newTilt = Input.acceleration;

		// Shapes only the size of the sideways reading through the curve, then restores its sign,
		// so left and right tilts get the same response.
		float xv = Mathf.Sign(newTilt.x) * horizontalScale.Evaluate(Mathf.Abs(newTilt.x));
		Vector3 target;

		// Example: an acceleration z of -0.5 gives a vertical target of 0. A z of -1 gives 0.5,
		// which settles at 10 degrees about X when tiltFactor is 1.
		target = new Vector3(-xv, -(newTilt.z + 0.5f));

        // Without an accelerometer, a reading that has not changed since the last frame counts as
        // no tilt.
        if (!SystemInfo.supportsAccelerometer  && lastAccel == newTilt)
        {
             target = Vector3.zero;
        }
        lastAccel = newTilt;
		if (!panEnabled)
		{
			target = Vector3.zero;
			currentTilt = target;
			transform.localRotation = Quaternion.identity;
			transform.localPosition = Vector3.zero;
			return;
		}

		currentTilt = Vector3.SmoothDamp(currentTilt, target, ref vel, 0.25f);

		transform.localPosition = Vector3.zero;
		transform.localEulerAngles = Vector3.zero;
		// Each orbit is about the pivot, in degrees: 32 per unit of x tilt about Y, and 20 per
		// unit of y tilt about X. LookAt then turns the object back to face the pivot.
		transform.RotateAround(new Vector3(transform.parent.position.x, transform.parent.position.y, 0), new Vector3(0, 1, 0), currentTilt.x * 32 * tiltFactor);
		transform.RotateAround(new Vector3(transform.parent.position.x, transform.parent.position.y, 0), new Vector3(1, 0, 0), currentTilt.y * 20 * tiltFactor);
		transform.LookAt(new Vector3(transform.parent.position.x, transform.parent.position.y, 0));
	}

}
