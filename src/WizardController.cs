using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Use projectile instead of instant melee damage, and attack range instead of target - position around very far in front
/// </summary>
public class WizardController : WalkingSoldierController {
	//ammo type
	public GameObject projectile;

	//projectile aoe effects radius
	public float splashRadius = 2f;

	// Use this for initialization
	new protected void Start () {
		base.Start();
		range = 10f;
	}
	/// <summary>
	/// spawns projectile, calculate target position for what and where may have been hit
	/// </summary>
	/// <returns>Was attack successful</returns>
	/// <param name="target">target, that is now last object in ray direction</param>
	protected override bool Attack(ITargetHandler target) {
		//attack for given target if there is a target and attack is ready
		if (attackCooldown > 0f) {
			return false;
		}
		
		if (target == null) {
			return false;
		}

		//create ammo object
		GameObject projectileObject = GameObject.Instantiate(projectile);
		WizardProjectile projectileController = projectileObject.GetComponent<WizardProjectile>();
		//set ammo damage
		projectileController.damage = damage;
		//set ammo explosion radius
		projectileController.splashRadius = splashRadius;
		//set projectile targetposition
		projectileController.target = target.GetGameObject().transform.position;
		//set ammo start position
		projectileObject.transform.position = transform.position;

		attackCooldown = attackTime;

		return true;
	}
}
