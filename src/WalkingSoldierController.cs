using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

/// <summary>
/// Keeps track of target's status. Moves soldiers - applying force and detecting conditions that should be changed to atack (LookForTarget, Attack)
/// </summary>
public abstract class WalkingSoldierController : SoldierBaseController {
	//attack/move target
	public ITargetHandler currentTarget;
	//target to which soldier will return after attacking ... will delete
	protected ITargetHandler ignoredTarget;
	//cache of closest to attack, object scaned in LookForTarget
	protected ITargetHandler closestObject;
	//object that is being attacked at the moment
	public DestroyablePiece objectToDamage;

	//colliders for detecting walls etc.
	public GameObject footCollider;
	public GameObject headCollider;
	public GameObject midCollider;
	//mesh that will be a little bit rotated in fixedUpdate (need to be child of this gameobject )
	public GameObject graphic;
	//time not moving since, helps getting things done when soldier got stuck
	private float notMovingFor;
	//some vars for recognizing environment
	private bool footContact;
	private bool midContact;
	private bool headContact;
	private bool soldierContact;

	//optimization - clear "contacts" at least once in a while
	private float lastClearance;

	//attack range ( not the same as attackable rect - for detecting attack target's direction )
	protected float range;
	//how much time since attack
	private float sinceAttack;

	//flag for attacking in this tick
	protected bool attacking;

	//flag for attacking in last tick ( for performing post pre tick operations )
	private bool didAttackLastTick;

	//used to convert between ammo type and soldier type, should test it somehow to check if convention is coherent
	static AerialLauncher.AmmoType GetAmmoType(SoldierType type) {
		switch (type) {
			case SoldierType.WARRIOR:
			return AerialLauncher.AmmoType.WARRIOR;
			
			case SoldierType.WIZARD:
			return AerialLauncher.AmmoType.WIZARD;
			
			case SoldierType.YETI:
			return AerialLauncher.AmmoType.YETI;
			
			case SoldierType.DRAGON:
			return AerialLauncher.AmmoType.DRAGON;
			
			default:
			throw new UnityException();
		}
	}

	/// <summary>
	/// sets up variables and randomized visual
	/// </summary>
	protected void Start() {
		base.Start();
		//randomized appearance
		Vector3 graphicPosition = graphic.transform.position;
		//a little bit of randomized depth
		graphicPosition.z += Random.Range(-1f, 2.6f);
		//a little bit of horizontal randomization
		graphicPosition.x += Random.Range(-0.4f, 0.4f);
		graphic.transform.position = graphicPosition;
	}

	/// <summary>
	/// main logic
	/// </summary>
	private void FixedUpdate() {
		attacking = false;

		if (currentTarget == null || !currentTarget.IsTargetable()) {
			LookForTarget();
		} else {
			bool didHitCurrentTarget = false;
			//check if target is what is directly at the moment
			closestObject = GetAttackTarget();
			//check if "current" target is what is close
			Vector3 targetPosition = currentTarget.GetGameObject().transform.position;
			targetPosition.z = 0f;
			Vector3 hitPosition = transform.position;
			hitPosition.z = 0f;
			//if is it something that is in range and exact object, then hit it,
			if (closestObject.GetGameObject() == currentTarget.GetGameObject() && (Vector3.Distance(hitPosition, targetPosition) < range || currentTarget.GetAttackableRect().Contains(hitPosition + (targetPosition - hitPosition).normalized * range))) {
				didHitCurrentTarget = true;
				DestroyablePiece piece = currentTarget.GetGameObject().GetComponent<DestroyablePiece>();
				if (piece != null) {
					//set attacked target object
					objectToDamage = piece;
					attacking = true;
				}
			}
			//else move towards
			if (!attacking) {
				MoveCloser(didHitCurrentTarget);
			}
			//this is already clear - move only one point out of 3
			footContact = false;
			headContact = false;
		}

		//clear contacts from time to time to ensure that they're in sync with physics (if they're clredar each frame movement is insane)
		if ((lastClearance + 0.1f) < Time.fixedTime) {
			lastClearance = Time.fixedTime;
			midContact = false;
			soldierContact = false;
		}

		//cancel attack animation
		if (didAttackLastTick) {
			didAttackLastTick = false;
			GetComponentInChildren<SoldierAnimator>().ClearAttack();
		}

		//perform attack
		if (attacking && sinceAttack > attackTime) {
			Attack(closestObject);
			GetComponentInChildren<SoldierAnimator>().DoAttack();
			didAttackLastTick = true;
			sinceAttack = 0;
		}

		sinceAttack += Time.deltaTime;
	}

	
	private void LookForTarget() {
		float lowestDist = Mathf.Infinity;
		Vector3 myPosition = transform.position;
		float searchRange = Mathf.Infinity;
		int teamBeingLookedFor = (int)Target.Team.Defender;
		
		foreach (ITargetHandler handlerTarget in Target.GetTargetsWithAllTags(myPosition, searchRange, (Target.Team)teamBeingLookedFor, new List<Target.TargetTag>(){Target.TargetTag.Room})) {
			if (handlerTarget == null) {

				continue;
			}
			float dist = Vector3.Distance(transform.position, handlerTarget.GetGameObject().transform.position);

			if (ignoredTarget != handlerTarget) {
				if (dist < lowestDist) {
					if ((Mathf.Abs(handlerTarget.GetGameObject().transform.position.x - transform.position.x) > 1f) || (handlerTarget.GetGameObject().transform.position.y < transform.position.y + 2)) {
						
					currentTarget = handlerTarget;
						lowestDist = dist;
					}
				}
			}
		}
				
		if (currentTarget == null && ignoredTarget != null) {
			currentTarget = ignoredTarget;
		}
				
		ignoredTarget = null;
	}

	/// <summary>
	/// moves soldier towards target if can, changes target if is stuck
	/// </summary>
	/// <param name="canHitTarget">If set to <c>true</c> and stuck - change target instead of demolishing way, as soldier can hit curent one.</param>
	protected virtual void MoveCloser(bool canHitTarget) {
		//for performing force
		float step = Time.fixedDeltaTime;

		//check the direction
		Vector3 diff = currentTarget.GetGameObject().transform.position - transform.position;
		//if is far away, move in that direction
		if (Mathf.Abs(diff.x) > 0.5f) {

			//change sprite orientation
			RotateTowardsTarget(diff.x);

			//add horizontal force
			if (footContact) {	
				GetComponent<Rigidbody2D>().AddRelativeForce(
					new Vector2(diff.x, 0f).normalized * movementSpeed * GetComponent<Rigidbody2D>().mass / Time.fixedDeltaTime);				
			} else {
				GetComponent<Rigidbody2D>().AddRelativeForce(
					new Vector2(diff.x, 0f).normalized * 0.1f * GetComponent<Rigidbody2D>().mass / Time.fixedDeltaTime);				
			}
		}
		//if is close - not moving horizontally
		else {
			//change velocity x for 0
			Vector2 newVelocity = GetComponent<Rigidbody2D>().velocity;
			newVelocity.x = 0;
			GetComponent<Rigidbody2D>().velocity = newVelocity;

			//if the target is too far away after some period of getting stuck - change target
			if (diff.y > 2f && notMovingFor > 0.3f) {
				
				if (!canHitTarget) {
					currentTarget = null;
				}
			}
		}



		//update notMovingFor
		if (Mathf.Abs(GetComponent<Rigidbody2D>().velocity.x) <= 0.3f) {
			notMovingFor += step;
		}
		else {
			notMovingFor = Random.Range(-0.1f, 0.1f);
		}

		//on stuck, try some other solutions
		if (notMovingFor > 0.5f) {
			HandleStuck(diff.x);
		}
	}

	#region rotation

	protected virtual void RotateTowardsTarget(float diffX) {
		float targetSign = Mathf.Sign(diffX);
		
		//check if moving towards target
		//if doesnt, then rotate by rotating the graphic
		if (Mathf.Sign(transform.localScale.x) != targetSign) {
			Vector3 scale = transform.localScale;
			scale.x *= -1f;								
			transform.localScale = scale;
		}
	}

	#endregion

	/// <summary>
	/// do steps necessary to get unstuck
	/// </summary>
	/// <param name="diffX">how far horizontally from target</param>
	protected virtual void HandleStuck(float diffX) {
		bool objectTooFarAway = false;
		//check if there is something close in range
		if (closestObject != null) {
			Vector3 targetPosition = closestObject.GetGameObject().transform.position;
			targetPosition.z = 0f;
			Vector3 hitPosition = transform.position;
			hitPosition.z = 0f;
			objectTooFarAway = Vector3.Distance(hitPosition, targetPosition) > range;
		}

		//check if there is something else in range
		if (closestObject == null || objectTooFarAway) {
			float closestDist = Mathf.Infinity;
			int layerMask = (1 << LayerMask.NameToLayer("Pieces"));

			RaycastHit2D[] hits = Physics2D.CircleCastAll(transform.position, 2f, Vector2.zero, 0f, layerMask);
			foreach (RaycastHit2D hit in hits) {				
				if (hit.collider.gameObject.GetComponent<DestroyablePiece>() != null) {
					//calculate distance from soldier
					float dist = Vector2.Distance(transform.position, hit.point);
					if (dist < closestDist) {
						closestObject = hit.collider.gameObject.GetComponent<ITargetHandler>();
						closestDist = dist;
					}
				}
			}
		}

		//if there is some target - other than general shit - let's stop and get it
		if (closestObject != null && currentTarget != null && closestObject.GetGameObject() != currentTarget.GetGameObject()) {
			DestroyablePiece destroyable = closestObject.GetGameObject().GetComponent<DestroyablePiece>();
			if (destroyable != null) {
				objectToDamage = destroyable;
				attacking = true;
				notMovingFor = Random.Range(-0.1f, 0.1f);
			}
		}
		
		//jump over tile - expects ground under ( ONLY WHEN NO NEIGHBOR FROM 3 SIDES), no medium or head collides...
		if (Mathf.Abs(diffX) > 2f
		    && notMovingFor > 0.2f
		    && !attacking
		    && !midContact
		    && footContact
		    && !soldierContact
		    && !headContact) {
			GetComponent<Rigidbody2D>().AddRelativeForce(new Vector2(0f, 8f) * GetComponent<Rigidbody2D>().mass / Time.fixedDeltaTime);
			notMovingFor = Random.Range(-0.1f, 0.1f);
		}
		
	}

	//touch = damage taken
	private void OnCollisionEnter2D(Collision2D collision) {
		//check if not soldier colision
		if (collision.gameObject.GetComponent<SoldierBaseController>() != null || collision.gameObject.GetComponent<Arrow>() != null) {
			return;
		}
		if (collision.relativeVelocity.magnitude > minForceToCount) {
			forceTaken += collision.relativeVelocity.magnitude;
		}
		CheckForDeath();
	}

	//foot means this should be land on ground, mid - that should jump on obstackle, head shouldn't touch abything while walking
	private void OnCollisionStay2D(Collision2D collision) {

		//ignore collisions when kinematic
		if (GetComponent<Rigidbody2D>().isKinematic) {
			return;
		}

		if (collision.gameObject.GetComponent<SoldierBaseController>() != null || collision.gameObject.GetComponent<Arrow>() != null) {
			return;
		}

		bool foot = false;

		foreach (ContactPoint2D point in collision.contacts) {
			if (point.otherCollider == footCollider.GetComponent<Collider2D>()) {
				//correct
				footContact = true;
				foot = true;
				Debug.DrawRay(point.point, point.normal, Color.green);
			} if (point.otherCollider == midCollider.GetComponent<Collider2D>()) {
				//correct
				midContact = true;
				Debug.DrawRay(point.point, point.normal, Color.blue);
			} if (point.otherCollider == headCollider.GetComponent<Collider2D>()) {
				//correct
				headContact = true;
				Debug.DrawRay(point.point, point.normal, Color.red);
			}
		}

		//hitting with head hurts much more
		if (headContact) {
			forceTaken += collision.relativeVelocity.magnitude * 0.3f;
		} else if (!foot) {
			if (collision.relativeVelocity.magnitude > minForceToCount) {
				forceTaken += collision.relativeVelocity.magnitude;
			}
		}
		CheckForDeath();
	}
}
