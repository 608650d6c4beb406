/*
 * Launches the ammo prefab from the launch point and gives its FireBall the tower's damage, its
 * splash radius and the target's position at the moment of firing. It then triggers the launcher's
 * Fired animation if there is one.
 */
using UnityEngine;

public class FireDef : ShootingDefense {

	public GameObject ammo;
	
	public override void FireAtTarget(ITargetHandler target)
	{
		// Now launch it!
		GameObject newAmmo = GameObject.Instantiate(ammo);
		FireBall newAmmoFireBall = newAmmo.GetComponent<FireBall>();
		newAmmoFireBall.damage = this.damage;
		newAmmoFireBall.splashRadius = this.splashRadius;
		newAmmoFireBall.target = target.GetGameObject().transform.position;
		newAmmo.transform.position = launchTransform.position;
		
		target = null;

		if((bool)launcherToAim){
			Animator animator = launcherToAim.GetComponentInChildren<Animator>();
			if( animator != null ){
				animator.SetTrigger("Fired");
			}
		}
	}
}
