/*
 * Keeps a pool of effect instances for each effect type, prewarmed in Start and kept across scene
 * loads. SpawnEffect looks up the type's entry and then, through DelayThenDo with the given delay,
 * spawns the first instance not in use. If all are busy, it instantiates and adds a new one, so a
 * pool only grows.
 */
using UnityEngine;
using System.Collections.Generic;

public class EffectManager : GameViewBehaviour, ISpawnEffectHandler {

	[System.Serializable]
	public class EffectPrefab {
		public EffectType effectType;
		public GameObject prefab;
		public int prewarm = 5;

		public List<EffectInstance> instances = new List<EffectInstance>();
	}
	public List<EffectPrefab> effectPrefabs;

	// Use this for initialization
	void Start () {
		DontDestroyOnLoad (gameObject);
		foreach (EffectPrefab ep in effectPrefabs) {
			// Replaces any list set in the Inspector, so the prewarmed instances form the starting
			// pool.
			ep.instances = new List<EffectInstance>();
			for (int i = 0; i < ep.prewarm; i++) {
				GameObject effect = GameObject.Instantiate (ep.prefab, Vector3.zero, Quaternion.identity) as GameObject;
				effect.transform.SetParent (transform);
				effect.transform.localScale = Vector3.one;

				EffectInstance instance = effect.GetComponent<EffectInstance>();
				ep.instances.Add(instance);
			}
		}
	}
	
	public void SpawnEffect(EffectType effectType, Vector3 worldPosition, float size = 1.0f, float delay = 0f){
		EffectPrefab prefab = GetPrefab (effectType);

		if (prefab == null)
						return;

		DelayThenDo (delay, delegate {
			bool done = false;
			// The linear scan stops at the first free instance; an instance becomes free again
			// once its own Spawn delay clears inUse.
			for (int i = 0; i < prefab.instances.Count && !done; i++) {
				if (!prefab.instances [i].inUse) {
					prefab.instances [i].Spawn (worldPosition, size);
					done = true;
				}
			}
			// no instance found, instantiate new one
			if (!done) {
				GameObject effect = GameObject.Instantiate (prefab.prefab, Vector3.zero, Quaternion.identity) as GameObject;
				effect.transform.SetParent (transform);
				effect.transform.localScale = Vector3.one;

				EffectInstance instance = effect.GetComponent<EffectInstance> ();
				prefab.instances.Add (instance);
				instance.Spawn (worldPosition, size);
			}
		});
	}

	/// <summary>
	/// Returns the first entry with a matching type. An unknown type logs an error, and SpawnEffect
	/// then does nothing.
	/// </summary>
	private EffectPrefab GetPrefab(EffectType type){
		foreach (EffectPrefab ep in effectPrefabs) {
			if(ep.effectType == type){
				return ep;
			}
		}
		Debug.LogError ("no effect prefab found! " + type);
		return null;
	}

	public enum EffectType {
		BuildingRubble,
		SoldierDeath,
		BackdropDestroy,
		DefensiveRoomDestroy,
		ManaLooted,
		GoldLooted
	}
}
