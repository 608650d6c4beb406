/*
 * Strikes instantly, with no projectile. It spawns a 0.3-second line effect at the target, draws
 * it as a jagged bolt back towards the tower and applies the damage straight to the target.
 */
using UnityEngine;
using System.Linq;

public class LightningDef : ShootingDefense {
	
	public GameObject effectPrefab;
	private float lightningNoiseFactor = 0.5f;
	
	public override void FireAtTarget(ITargetHandler target)
	{
		GameObject newEffect = GameObject.Instantiate(effectPrefab);
		newEffect.transform.position = target.GetGameObject().transform.position + new Vector3(0,0,-2);
		Lifetime lifeTimeScript = newEffect.AddComponent<Lifetime>();
		lifeTimeScript.lifetime = 0.3f;
		LineRenderer newEffectLineRenderer = newEffect.GetComponent<LineRenderer>();
		newEffectLineRenderer.GetComponent<Renderer>().sortingOrder=10000;

		Vector3 relativeTargetPosition = transform.position - target.GetGameObject().transform.position;
		// The vertex count is the whole-unit distance plus one. At 6.8 units, length is 6, giving
		// 7 vertices; vertices 1 to 5 sit at z/6 along the offset, each moved by up to 0.5 in x
		// and y.
		int length = (int)Vector3.Distance(Vector3.zero, relativeTargetPosition);
		newEffectLineRenderer.SetVertexCount(length + 1);

		if (length > 1) {
			foreach (int z in Enumerable.Range(1, length-1)) {
				newEffectLineRenderer.SetPosition(z, 
				                                    relativeTargetPosition * z / length + new Vector3(Random.Range(-lightningNoiseFactor, lightningNoiseFactor), 
				                                                                                      Random.Range(-lightningNoiseFactor, lightningNoiseFactor)));
			}

		}

		// The end vertex sits at the full offset. Within 1 unit, length is 0 and this is the only
		// vertex set.
		newEffectLineRenderer.SetPosition(length, relativeTargetPosition);
		target.ApplyDamage(damage);
		
		target = null;
		
		if((bool)launcherToAim){
			Animator animator = launcherToAim.GetComponentInChildren<Animator>();
			if( animator != null ){
				animator.SetTrigger("Fired");
			}
		}
	}
}
