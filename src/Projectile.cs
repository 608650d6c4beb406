/*
 * A launched projectile that registers itself with Target as an attacker-team target for its
 * lifetime. It starts with a spin force and freshly restarted particle effects. On its first
 * collision it stops the camera following it and destroys itself two seconds later. It takes no
 * damage, and its attackable rect is a zero-size point at its position.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class Projectile : InputObject, ITargetHandler {
	public bool readyToDie;

	private Vector3 touchStartPos;

	public float startSpeed;

	public List<Target.TargetTag> targetTags;

	public string hitSoundKey;

	bool destroying = false;

	protected bool rotate = true;

	protected void Awake() {
		base.Awake ();
		Target.TargetCreated (this);
	}
	private void OnDestroy() {
		base.OnDestroy ();
		Target.TargetDestroyed (this);
	}

	private void Start() {
		if (rotate) {
			// Pushing at a point offset 20 units up adds spin as well as a forward push;
			// subclasses clear rotate to skip it.
			GetComponent <Rigidbody2D>().AddForceAtPosition(new Vector2(100, 0), Vector2.up * 20);
		}
		foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>()) {
			ps.Clear ();
			// Clears and restarts each particle system so its effect starts fresh with the
			// projectile.
			ps.Simulate (0.0001f, false, true);
			ps.Play ();
		}
	}

	void OnCollisionEnter2D(Collision2D coll) {
		OnHit ();
	}

	public virtual void OnHit() {
		// Only the first hit schedules destruction; later contacts just replay the hit sound.
		if (!destroying) {
			destroying = true;

			PinchZoom.GetSingleton ().StopFollowing (gameObject);

			if (GetComponent<ParticleSystem>()) {
				GetComponent<ParticleSystem>().Stop();
			}
			StartCoroutine(DestroyBall());
		}

		if (hitSoundKey != string.Empty) {
			BroadcastToAllGameObjectsWithInterface<IPlaySoundHandler> ((x, y) => {
				x.OnPlayWorldSoundEvent(hitSoundKey, transform.position);
			});
		}
	}

	IEnumerator DestroyBall() {
		yield return new WaitForSeconds(2);
		Destroy(gameObject);
	}

	public bool IsTargetable() {
		// Uses Unity's overloaded comparison, so a destroyed projectile reports false.
		return this != null; 
	}

	public bool HasAnyTargetingTag(params Target.TargetTag[] tags) {
		foreach (var tag in tags) {
			if (targetTags.Contains (tag)) {
				return true;
			}
		}
		return false;
	}

	public bool HasAllTargetingTags(params Target.TargetTag[] tags) {
		foreach (var tag in tags) {
			if (!targetTags.Contains (tag)) {
				return false;
			}
		}
		return true;
	}

	public Target.Team GetTeam() {
		return Target.Team.Attacker;
	}

	public GameObject GetGameObject() {
		return gameObject;
	}

	public void ApplyDamage(float amount) {}

	public Rect GetAttackableRect() {
		// The rect has zero size, so a random point chosen inside it is always the projectile's
		// position.
		return new Rect{ center = (Vector2)transform.position };
	}
}
