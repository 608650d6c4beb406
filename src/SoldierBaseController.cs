using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public abstract class SoldierBaseController : GameViewBehaviour, ITargetHandler {
	public enum SoldierType{
		WARRIOR = 0,
		WIZARD = 1,
		YETI = 2,
		DRAGON = 3,
		WHELP = 4
	}

	//how hard will enemy hit after losing forward momentum with wall
	private const float hitRange = 2f;
	//total force taken by soldier, will die if is bigger than this max
	public float forceTaken = 0;																											

	public SoldierType type;
	private float freezedFor;
	private int level;

	//max health points
	public float healthPoints;
	//in what speed territory moves
	protected float movementSpeed;
	//attack speed
	protected float attackTime;
	//remaining time before next attack
	protected float attackCooldown;
	//building damage
	protected float damage;
	//range for attacking ( used both for ranged and melee attacks )
	public float attackRange;
	//range for detecting an enemy
	public float visionRange;
	//rect relative to pos to be consider in attack range
	public Rect attackableRect;

	//targets it can be attacked and attack
	public List<Target.TargetTag> targetTags;

	protected ITargetHandler defender;

	//minimum force needed to do damage and count taken force
	protected float minForceToCount = 10f;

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
			
			case SoldierType.WHELP:
			return AerialLauncher.AmmoType.WHELP;
			
			default:
			throw new UnityException();
		}
	}

	protected override void Awake() {
		base.Awake();

		//register as target
		Target.TargetCreated(this);
	}
	
	protected void Start() {
		//get configurations for upgraded level
		level = UpgradeManager.GetSingleton().GetTroopLevel(GetAmmoType(type));
		Configurations.TroopConfiguration conf = Configurations.GetSingleton().GetTroopConfigurations(GetAmmoType(type), level); 
		//set attributes
		healthPoints = conf.hitpoints;
		attackTime = conf.attackSpeed;
		damage = conf.damage;
		movementSpeed = conf.movementSpeed;

		BroadcastToAllGameObjectsWithInterface<IUnitCreatedHandler>((x, y) => {
			x.OnUnitCreated(this);
		});
	}

	protected void Update() {
		if (transform.position.y < -40f) {
			Destroy(gameObject);
		}

		//update cooldowns
		attackCooldown = Mathf.MoveTowards(attackCooldown, 0f, Time.deltaTime);
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		//unregister as target
		Target.TargetDestroyed(this);

		BroadcastToAllGameObjectsWithInterface<IUnitCreatedHandler>((x, y) => {
			x.OnUnitDestroyed(this);
		});

		BroadcastToAllGameObjectsWithInterface<ISpawnEffectHandler>((x, y) => {
			x.SpawnEffect(EffectManager.EffectType.SoldierDeath, transform.position);
		});
	}

	//checks what can be attacked with given attack range in direction of defender ( mostly used for wizard )
	protected ITargetHandler GetAttackTarget() {
		if (defender == null) {
			return null;
		}
		//check if  wasn't deleted
		if (defender.GetGameObject() == null) {
			defender = null;
			return null;
		}
		int layerMask = (1 << LayerMask.NameToLayer("Pieces")) | (1 << LayerMask.NameToLayer("Rooms")) | (1 << LayerMask.NameToLayer("RoomFloors"));
		List<RaycastHit2D> hits = new List<RaycastHit2D>();
		hits.AddRange(Physics2D.RaycastAll(transform.position, (defender.GetGameObject().transform.position - transform.position).normalized, attackRange, layerMask));
		if (hits.Count == 0) {
			return null;
		}
		//temporary and inefficient
		//order by distance
		hits.Sort(SortComparison);

		foreach (RaycastHit2D hit in hits) {
			ITargetHandler handler = hit.rigidbody.GetComponent<ITargetHandler>();
			if (handler != null) {
				return handler;
			}
		}
		return null;
	}

	protected virtual bool Attack(ITargetHandler target) {
		//attack for given target if there is a target and attack is ready
		if (attackCooldown > 0f) {
			return false;
		}

		if (target == null) {
			return false;
		}

		target.ApplyDamage(damage);

		attackCooldown = attackTime;

		return true;
	}

	public void ApplyDamage(float damage) {
		//add all damage taken
		forceTaken += damage;

		CheckForDeath();
	}

	public void FreezeFor(float time) {
		freezedFor = time;
	}

	protected void CheckForDeath() {
		//check if obtained force is bigger than max
		if (forceTaken > healthPoints) {
			Destroy(gameObject);
		}
	}

	#region ITargetHandler implementation

	public bool IsTargetable() {
		return gameObject != null;
	}

	public bool HasAnyTargetingTag(params Target.TargetTag[] tags) {
		foreach (Target.TargetTag tag in tags) {
			if (targetTags.Contains(tag)) {
				return true;
			}
		}
		return false;
	}

	public bool HasAllTargetingTags(params Target.TargetTag[] tags) {
		foreach (Target.TargetTag tag in tags) {
			if (!targetTags.Contains(tag)) {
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


	public Rect GetAttackableRect() {
		return new Rect() {
			width = attackableRect.width,
			height = attackableRect.height,
			center = (Vector2)transform.position + attackableRect.center
		};
	}
	#endregion
	int SortComparison (RaycastHit2D hit1, RaycastHit2D hit2) {
		return Vector2.Distance(transform.position, hit1.point).CompareTo(Vector2.Distance(transform.position, hit2.point));
	}
}   
