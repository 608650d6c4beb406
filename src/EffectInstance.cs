/*
 * A pooled effect. Spawn marks it in use, moves it and scales it by size, triggers the spawn
 * animation and frees it again after five seconds; named particle systems can be played on demand.
 */
using UnityEngine;
using System.Collections.Generic;

public class EffectInstance : GameViewBehaviour {

	public List<ParticleSystem> particleSystems;
	public bool inUse;
	public float effectLength = 5f;

	public virtual void Spawn(Vector3 worldPosition, float size) {
		inUse = true;

		transform.position = worldPosition;
		transform.localScale = Vector3.one * size;
		animator.SetTrigger ("spawn");

		DelayThenDo (5f, delegate {
			inUse = false;
		});
	}

	public virtual void StartParticleSystem(string particleSystemName) {
		foreach (ParticleSystem ps in particleSystems) {
			if (ps.name.ToLower () == particleSystemName.ToLower ()) {
				ps.Play();
			}
		}
	}
}
