/*
 * Treats size as a particle count rather than a scale. Spawn truncates it (3.7 becomes 3) and
 * leaves the scale unchanged, and StartParticleSystem emits that many particles from the matching
 * systems.
 */
using UnityEngine;

public class CountableEffectInstance : EffectInstance {

	private int count;

	public override void Spawn (Vector3 worldPosition, float size)
	{
		count = (int)size;
		inUse = true;
		transform.position = worldPosition;
		animator.SetTrigger ("spawn");
		DelayThenDo (5f, delegate {
			inUse = false;
		});
	}

	public override void StartParticleSystem (string particleSystemName)
	{
		foreach (ParticleSystem ps in particleSystems) {
			if (ps.name.ToLower () == particleSystemName.ToLower ()) {
				ps.Emit(count);
			}
		}
	}
}
