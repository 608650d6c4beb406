using UnityEngine;

/// <summary>
/// class representing wizard projectile - explodes on hit with magic aoe area effect
/// </summary>
public class WizardProjectile : PosTargetAmmoBase {
	[HideInInspector]
	public float damage;

	[HideInInspector]
	public float splashRadius;

	//effects on hit to instantiate
	public GameObject hitEffectTemplate;

	protected override void OnHitTarget() {
		Vector2 position2d = new Vector2(transform.position.x, transform.position.y);
		//do splash damage
		int layerMask = (1 << LayerMask.NameToLayer("Pieces")) | (1 << LayerMask.NameToLayer("Rooms"));
		
		foreach (Collider2D hitCollider in Physics2D.OverlapCircleAll(position2d + Vector2.right * 0.1f, splashRadius, layerMask)) {
			DestroyablePiece piece = hitCollider.transform.GetComponent<DestroyablePiece>();
			//if found destructable piece - damage it
			if (piece != null) {
				piece.HitDamage(damage, false);
			}
		}

		//create effect
		GameObject effect = GameObject.Instantiate(hitEffectTemplate);
		//set effect position to projectile position
		effect.transform.position = transform.position;

		//remove proj
		GameObject.Destroy(gameObject);
	}
}
