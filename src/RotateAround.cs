/*
 * Swings the object around the target about the world up axis. Each LateUpdate resets its local
 * pose and rotates it by path.Evaluate(t·speed)·range degrees, so the angle is absolute rather
 * than accumulated; a curve value of 0.5 with range 180 gives 90°. Pause freezes it for a given
 * time, and ResetPan restarts it from rest.
 */
using UnityEngine;

public class RotateAround : MonoBehaviour {
	public Transform target;
	public float speed = 1;
	public float range = 180; // In degress
	public AnimationCurve path;
	float t;
	float pauseTimer = 0;

	void LateUpdate () {
		if (target == null){
			return;
		}
		if (pauseTimer > 0){
			pauseTimer -= Time.deltaTime;
			return;
		}
		Vector3 direction = (transform.position - target.position).normalized;
		Matrix4x4 rot = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, Time.deltaTime*180, 0), Vector3.one);
		direction = rot.MultiplyPoint(direction);
		
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		
		t+=Time.deltaTime;
		transform.RotateAround(target.position, Vector3.up, path.Evaluate(t*speed)*range);
		
	}

	public void ResetPan()
	{
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		t = 0;
		pauseTimer = 0;
	}

	public void Pause(float time)
	{
		pauseTimer = time;
	}
}
