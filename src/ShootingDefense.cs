/*
 * Shared base for towers that fire at troops. Twice a second it picks the closest Troop-tagged
 * target between minRange and maxRange. Each frame it holds a target, it hands that target to the
 * subclass's FireAtTarget once reloadTime has passed. The stats come from DefensiveConfigurations
 * at the building's level, both on Awake and again after an upgrade. Selection is broadcast to
 * defense-select handlers, and on destruction the tower pushes nearby pieces and rooms away and
 * spawns a destroy effect.
 */
using UnityEngine;

public abstract class ShootingDefense : BuildingFeature {
	
	private const float explosionRange = 10f;
	
	[HideInInspector]
	public float reloadTime;
	[HideInInspector]
	public float maxRange;
	[HideInInspector]
	public float minRange;
	[HideInInspector]
	public float damage;
	[HideInInspector]
	public float splashRadius;
	[HideInInspector]
	public bool supportInDirect;
	[HideInInspector]
	public bool supportDirect;
	[HideInInspector]
	public float explosiveForce;
	
	
	public Transform launchTransform;
	public GameObject launcherToAim; // To allow the tower to move the arrow launcher to better aim
	
	private ITargetHandler target;
	
	private float runSince = 0;

	public abstract void FireAtTarget(ITargetHandler target);

	/// <summary>
	/// Starts at infinity so that a newly built tower fires at its first chance.
	/// </summary>
	private float sinceLastFire = float.PositiveInfinity;
	
	void Awake() {
		base.Awake ();
		int level = this.GetBuilding ().buildingLevel;
		DefensiveConfigurations.SetConfigs (this, level);
	}
	
	public override void OnUpgradeFinished(){
		base.OnUpgradeFinished();
		int level = this.GetBuilding().buildingLevel;
		DefensiveConfigurations.SetConfigs (this, level);
	}
	
	void Update () {
		if (isBuilt && !isUpgrading) {
			runSince+=Time.deltaTime;
			if(runSince > 0.5f){ // Only run the target seeking logic twice a second for performance reasons
				runSince = 0.0f;
				target = null;
				
				if(supportDirect){ // only doing direct fire targets for now. no indirect targetting algorithm yet.
					FindDirectFireTarget();
				}
				// launcherToAim is optional; without it, no rest rotation happens.
				if(target==null && launcherToAim){ // Move the aim back if no target has been found
					iTween.RotateTo(launcherToAim, new Vector3(0,0,0), 0.8f);
				}
			}
			if(target!=null){ // Assuming that a target has been found, attempt to shoot at it
				FireAtTarget();
			}
		}
		sinceLastFire+=Time.deltaTime;
	}
	
	private void FindDirectFireTarget(){ // Race to find the closest direct fire targetable tag
		// Starting the bar at maxRange rejects anything at or beyond it, measured from the launch
		// point, while the search circle is centred on the tower itself. When two targets tie, the
		// first one found is kept.
		float distanceToBeat = maxRange;
		Vector3 position = transform.position;
		float searchRadius = maxRange;
		Target.Team ignoreTeam = 0;
		foreach(ITargetHandler potentialTarget in Target.GetTargetsWithAllTags(position, searchRadius, ignoreTeam, 
			new System.Collections.Generic.List<Target.TargetTag>{Target.TargetTag.Troop}))
		{
			float dist = Vector3.Distance(launchTransform.position, potentialTarget.GetGameObject().transform.position);
			if (dist < distanceToBeat && dist > minRange) {
				target = potentialTarget;
				distanceToBeat = dist;
			}
		}
	}

	private void FireAtTarget(){
		if(sinceLastFire < reloadTime){
			return;
		}
		// The timer resets before the subclass fires, and the target field is kept, so shots
		// repeat every reloadTime until the next scan replaces or drops it.
		sinceLastFire = 0;

		FireAtTarget(target);
	}
	
	public override void StartConstruction ()
	{
		
	}
	
	public override void AfterConstructed ()
	{
		
	}
	
	public override bool OnClick ()
	{
		return false;
	}
	
	public override void OnSelect() {
		// Handlers are told which defense was picked; deselection sends no defense.
		GameViewBehaviour.BroadcastToAllGameObjectsWithInterface<IDefenseSelectHandler>((x, y) => {
			x.OnDefenseSelected(this);
		});
	}
	
	public override void OnDeselect() {
		GameViewBehaviour.BroadcastToAllGameObjectsWithInterface<IDefenseSelectHandler>((x, y) => {
			x.OnDefenseDeselected();
		});
	}
	
	protected void OnDestroy(){
		base.OnDestroy();
		// Only pieces and rooms within 10 units are pushed, each away from the tower's centre,
		// with the force applied at that centre.
		int mask = (1 << LayerMask.NameToLayer("Pieces")) | (1 << LayerMask.NameToLayer("Rooms"));
		
		foreach(Collider2D collider in  Physics2D.OverlapCircleAll(transform.position, ShootingDefense.explosionRange, mask))
		{
			if(collider.gameObject != this.gameObject)
			{
				Rigidbody2D rigidbody = collider.attachedRigidbody;
				Vector3 difference = rigidbody.transform.position - transform.position;
				float factor = 1 - Vector2.Distance(rigidbody.transform.position, transform.position) / ShootingDefense.explosionRange;
				rigidbody.AddForceAtPosition(difference.normalized * explosiveForce * factor, transform.position);
			}
		}
		// Every ISpawnEffectHandler, such as the effect pool, is asked for a size-1 destroy effect
		// at the tower.
		GameViewBehaviour.BroadcastToAllGameObjectsWithInterface<ISpawnEffectHandler>((x, y) => {
			x.SpawnEffect(EffectManager.EffectType.DefensiveRoomDestroy, transform.position, 1.0f);
		});
	}
}
