/*
 * Launches the ammo prefab from the launch point and gives its IceBall this tower's damage, splash
 * radius and a copy of the target's current position. It then plays the launcher's Fired trigger
 * when an animator exists.
 */
using UnityEngine;

public class IceDef : ShootingDefense {
	
	public GameObject ammo;
	
	public override void FireAtTarget(ITargetHandler target)
	{
		// Now launch it!
		GameObject newAmmo = GameObject.Instantiate(ammo);
		IceBall newAmmoIceBall = newAmmo.GetComponent<IceBall>();
		newAmmoIceBall.damage = this.damage;
		newAmmoIceBall.splashRadius = this.splashRadius;
		newAmmoIceBall.target = target.GetGameObject().transform.position;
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
