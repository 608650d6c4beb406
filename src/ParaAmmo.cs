/*
 * A projectile that, once within 2 units of a piece, room or the ground, spawns its soldier at
 * that spot on the z = 0 plane and removes itself.
 */
using UnityEngine;

public class ParaAmmo : Projectile {
	public GameObject soldierPrefab;

	bool firstHit = true;

	void Awake() {
		base.Awake ();
		// Turns off the spin force that Projectile.Start would apply.
		rotate = false;
	}

	public void FixedUpdate()
	{
		Vector3 scale = transform.localScale;
		// Mirrors the sprite to face its horizontal direction of travel.
		scale.x = Mathf.Sign(gameObject.GetComponent<Rigidbody2D>().velocity.x);
		transform.localScale = scale;
		
		int layerMask = (1 << LayerMask.NameToLayer("Pieces")) | (1 << LayerMask.NameToLayer("Rooms")) | (1 << LayerMask.NameToLayer("Ground"));
		var hit = Physics2D.OverlapCircle(transform.position, 2, layerMask);
		if (hit != null && firstHit) {
			// Destroy is deferred, so this flag stops another FixedUpdate in the same frame from
			// spawning a second soldier.
			firstHit = false;
			GameObject newSoldier = Instantiate(soldierPrefab);
			Vector3 tp = transform.position;
			tp.z = 0;
			newSoldier.transform.position = tp;
			Destroy(gameObject);
		}
	}
}
