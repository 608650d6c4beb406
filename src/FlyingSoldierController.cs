/*
 * Drives a flying soldier in FixedUpdate. It picks the closest defender, preferring the
 * preferredTarget tags, then either flies to a point past that defender or holds position and
 * attacks whatever GetAttackTarget returns. Movement steers the rigidbody velocity toward
 * moveTarget, which FindFreeSpot pushes away from other fliers kept in a shared static list that
 * Awake and OnDestroy maintain. Attack fires one particle after attackDelay and applies damage
 * when that particle should arrive.
 */
using UnityEngine;
using System.Collections.Generic;

public class FlyingSoldierController : SoldierBaseController {
	public List<Target.TargetTag> preferredTarget;

	private Rigidbody2D rb;
	public Animator modelAnimator;
	public Transform modelTransform;
	private Vector2 lookDirectionTarget;

	private Vector2 moveTarget;

	public ParticleSystem projectile;
	public float attackDelay;

	public string attackSoundKey;
	public string hitSoundKey;

	float minDistanceToOtherFliers = 3;

	/// <summary>
	/// Shared by all fliers so FindFreeSpot can space them apart.
	/// </summary>
	static List<FlyingSoldierController> allFliers = new List<FlyingSoldierController>();

	protected override void Awake() {
		base.Awake();
	
		rb = GetComponent<Rigidbody2D>();

		allFliers = allFliers ?? new List<FlyingSoldierController>();
		allFliers.Add(this);
	}

	protected override void OnDestroy() {
		base.OnDestroy ();
		allFliers.Remove(this);
	}

	void FixedUpdate() {
		if (defender == null || !defender.IsTargetable()) {
			// Retargets only when the current defender is gone or untargetable. If no defender
			// with a preferred tag is within vision range, any defender is taken.
			defender = Target.GetClosestTarget(transform.position, visionRange, Target.Team.Defender, preferredTarget);
			if (defender == null) {
				defender = Target.GetClosestTarget(transform.position, visionRange, Target.Team.Defender, new List<Target.TargetTag>());
			}
		}
		if (defender == null) {
			Stop ();
			modelAnimator.SetBool ("moving", false);
		} else {
			modelAnimator.SetBool ("moving", false);
			ITargetHandler attackTarget = GetAttackTarget();
			if (attackTarget == null) {
				Move ();
				modelAnimator.SetBool ("moving", true);
				lookDirectionTarget = moveTarget;
			} else {
				Stop ();
				if (Attack(attackTarget)) {
					modelAnimator.SetTrigger ("attack");
				}
				// Faces the defender horizontally, at the flier's own height.
				lookDirectionTarget = new Vector2(defender.GetGameObject ().transform.position.x, transform.position.y);
			}
		}
        // Keeps the destination at least 10 units high.
        moveTarget.y = Mathf.Max(moveTarget.y, 10);
		Vector3 adjustedDirection = ((Vector3)lookDirectionTarget - transform.position).normalized;
		modelTransform.forward = Vector3.RotateTowards (modelTransform.forward, adjustedDirection, Time.deltaTime * Mathf.PI * 2, float.PositiveInfinity);

		// Accelerates only when the model faces within 90 degrees of its look direction; otherwise
		// it brakes ten times faster than it accelerates.
		if (Vector2.Angle (modelTransform.forward, adjustedDirection) < 90) {
			rb.velocity = Vector2.MoveTowards(rb.velocity, (moveTarget - rb.position).normalized * movementSpeed, Time.deltaTime * 10);
		} else {
            rb.velocity = Vector2.MoveTowards(rb.velocity, Vector2.zero, Time.deltaTime * 100);
        }
	}

	protected override bool Attack(ITargetHandler target) {
		if (attackCooldown > 0) {
			return false;
		}
		if (target == null) {
			return false;
		}
		Rect destRect = target.GetAttackableRect ();
		Vector2 hitSpot = new Vector2 (Random.Range (destRect.xMin, destRect.xMax), Random.Range (destRect.yMin, destRect.yMax));

		DelayThenDo (attackDelay, () => {
			projectile.transform.forward = ((Vector3)hitSpot - projectile.transform.position).normalized;
			// The lifetime equals the travel time, so the particle expires at the hit spot: a
			// distance of 20 at start speed 10 gives a lifetime of 2 seconds.
			projectile.startLifetime = Vector3.Distance (hitSpot, projectile.transform.position) / projectile.startSpeed;
			projectile.Emit (1);

			PlayWorldSoundEvent(attackSoundKey, transform.position);

			// Damage lands when the particle arrives and is skipped if the target object has been
			// destroyed in the meantime.
			DelayThenDo (projectile.startLifetime, () => {
				if (target.GetGameObject () != null) {
					target.ApplyDamage (damage);
					PlayWorldSoundEvent (hitSoundKey, target.GetGameObject ().transform.position);
				}
			});
		});

		// The cooldown starts when the attack is scheduled, not when the particle is emitted.
		attackCooldown = attackTime;
		return true;
	}

	void OnDrawGizmos() {
		Gizmos.DrawLine (transform.position, moveTarget);

		ITargetHandler attackTarget = GetAttackTarget();
		if (attackTarget != null) {
			Gizmos.color = Color.red;
			Gizmos.DrawLine (transform.position, attackTarget.GetGameObject ().transform.position);
			Gizmos.color = Color.white;
		}
	}

	void Move() {
		if (defender == null || defender.GetGameObject () == null) {
			defender = null;
			return;
		}
		// Picks a point attackRange - 1 beyond the defender, on the line from the flier. A flier
		// at (0, 20), a defender at (10, 20) and attackRange 5 give (14, 20).
		Vector2 approachPoint = ((Vector2)defender.GetGameObject ().transform.position + ((Vector2)defender.GetGameObject ().transform.position - rb.position).normalized * (attackRange - 1));

		moveTarget = FindFreeSpot(approachPoint);
		lookDirectionTarget = (Vector2)defender.GetGameObject ().transform.position;
	}

	void Stop() {
		moveTarget = FindFreeSpot(rb.position);
	}

	/// <summary>
	/// Makes one pass over the other fliers. Each one closer than minDistanceToOtherFliers pushes
	/// the spot directly away by the shortfall plus 2, so a flier 1 unit away moves it 4 units.
	/// </summary>
	Vector2 FindFreeSpot(Vector2 target) {
		Vector2 result = target;
		foreach (var flier in allFliers) {
			if (flier == this) {
				continue;
			}
			Vector2 other = flier.transform.position;
			var dist = Vector2.Distance (result, other);
			if (dist < minDistanceToOtherFliers) {
				result = result + (result - other).normalized * (minDistanceToOtherFliers - dist + 2);
			}
		}
		return result;
	}
}
