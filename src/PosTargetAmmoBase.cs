using UnityEngine;

/// <summary>
/// class representing ammo that is moving towards position represented by "target" and then dissapears without time delay or animation
/// </summary>
public class PosTargetAmmoBase : MonoBehaviour {
	[HideInInspector]
	//target position - same as projectile start position if unset
	public Vector2 target;

	//move speed of projectile
	protected float speed = 10f;

	private void Start() {
		//correct position and apply initial velocity
		FixedUpdate();
	}

	private void FixedUpdate() {
		//check hit
		if (Vector2.Distance(target, transform.position) < 1f) {
			OnHitTarget();
		} else {
			//move towards target - for now this way of movement is pretty stupid but at least secure
			Vector2 position2d = new Vector2(transform.position.x, transform.position.y);
			Vector2 v = (target - position2d).normalized * speed;
			//check if this is the speed we want
			if (v.magnitude < speed - 1f) {
				//bad
				Debug.DebugBreak();
				Debug.Break();
			}
			GetComponent<Rigidbody2D>().velocity = v;
		}
	}
		
	protected virtual void OnHitTarget() {
		// no implementation in base class
	}
}
