/*
 * Runs an archer tower that, twice a second, picks the closest soldier it can hit. It prefers a
 * clear straight line and falls back to a soldier that is open from above; if it finds neither, it
 * swings the launcher back to rest. Each frame that it has a target, FireAtTarget waits out the
 * reload, solves the launch angle for that mode, tilts the launcher and spawns an arrow with that
 * velocity. The sign of the x scale sets which way the tower faces.
 */
using UnityEngine;

public class ArchersTower : BuildingFeature {

	[HideInInspector]
	public float reloadTime;
	[HideInInspector]
	public float maxRange;
	[HideInInspector]
	public float minRange;
	[HideInInspector]
	public float damage;
	[HideInInspector]
	public bool supportInDirect;
	[HideInInspector]
	public bool supportDirect;
	
	public GameObject ammo;
	
	public Transform launchTransform;
	public GameObject launcherToAim; // To allow the tower to move the arrow launcher to better aim
	
	/// <summary>
	/// Set by the last scan and cleared after every shot or failed shot, so at most one arrow
	/// leaves per half-second scan even when reloadTime is shorter.
	/// </summary>
	private SoldierBaseController target;
	
	private float runSince = 0.0f;
	/// <summary>
	/// Set by whichever search chose the target; in FireAtTarget it selects either the flat arc at
	/// double speed or the high lob.
	/// </summary>
	private bool isDirect = true;

	private float sinceLastFire = float.PositiveInfinity;

	void Awake(){
		base.Awake();
		SetConfigs();
	}

	void Start(){
		
	}
	
	public override void OnUpgradeFinished(){
		base.OnUpgradeFinished();
		SetConfigs();

	}

	// The tower's stats for its level, as DefensiveConfigurations gives the other towers theirs.
	private void SetConfigs(){
		Configurations.DefensiveConfiguration configs = Configurations.GetSingleton().GetDefensiveTowerConfigurations(GetBuilding().type, GetBuilding().buildingLevel);
		reloadTime = configs.reloadTime;
		maxRange = configs.maxRange;
		minRange = configs.minRange;
		damage = configs.damage;
		supportInDirect = configs.supportInDirect;
		supportDirect = configs.supportDirect;
	}

	private void Update () {
		if (isBuilt && !isUpgrading) {
			runSince+=Time.deltaTime;
			if(runSince > 0.5f){ // Only run the target seeking logic twice a second for performance reasons
				runSince = 0.0f;
				target = null;

				if(supportDirect){ // Give priority to direct targets!
					FindDirectFireTarget();
				}
				if(target == null && supportInDirect){ // Try to find indirect targets only as a second option
					FindIndirectFireTarget();
				}
				if(target==null){ // Move the aim back if no target has been found
					iTween.RotateTo(launcherToAim, new Vector3(0,0,0), 0.8f);
				}
			}
			if(target!=null){ // Assuming that a target has been found, attempt to shoot at it
				FireAtTarget();
			}
		}
		sinceLastFire+=Time.deltaTime;
	}
	
	private void FindDirectFireTarget(){ // Race to find the closest direct fire targetable soldier
		float distanceToBeat = float.PositiveInfinity;
		foreach(SoldierBaseController s in FindObjectsOfType<SoldierBaseController>()){
			// With a positive x scale, a launcher at x 10 and a soldier at x 12 give (10-12)*1 =
			// -2, so that soldier is skipped; a flipped scale allows the other side.
			if((launchTransform.position.x - s.transform.position.x)*Mathf.Sign(transform.localScale.x)<0){ // Don't shoot backwards
				continue;
			}
			float dist = Vector3.Distance(launchTransform.position, s.transform.position);
			// The ray is maxRange long, so it also caps the range; if a Pieces collider is hit
			// first, the shot is blocked.
			RaycastHit2D hit = RaycastSoldier(s, launchTransform.position, maxRange);
			if(hit.collider!=null){
				Debug.DrawLine(launchTransform.position, hit.centroid, Color.red);
				if(hit.collider.gameObject.layer==LayerMask.NameToLayer("Soldier") && dist < distanceToBeat && dist > minRange){
					target = s;
					distanceToBeat = dist;
					isDirect = true;
				}
			}
		}
	}
	
	private void FindIndirectFireTarget(){ // Race to find the closest indirect fire targetable soldier
		float distanceToBeat = float.PositiveInfinity;
		foreach(SoldierBaseController s in FindObjectsOfType<SoldierBaseController>()){
			if((launchTransform.position.x - s.transform.position.x)*Mathf.Sign(transform.localScale.x)<0){ // Don't shoot backwards
				continue;
			}
			float dist = Vector3.Distance(launchTransform.position, s.transform.position);
			// Casting down from y 1000 over the soldier checks that no Pieces collider lies above
			// it, so a high lob can drop onto it.
			Vector3 sTopPos = s.transform.position;
			sTopPos.y = 1000.0f;
			RaycastHit2D hit = RaycastSoldier(s, sTopPos, 2000.0f);
			if(hit.collider!=null){
				Debug.DrawLine(launchTransform.position, hit.centroid, Color.red);
				if(hit.collider.gameObject.layer==LayerMask.NameToLayer("Soldier")
				   && dist < distanceToBeat && dist < maxRange && dist > minRange){
					target = s;
					distanceToBeat = dist;
					isDirect = false;
				}
			}
		}
	}
	
	private RaycastHit2D RaycastSoldier(SoldierBaseController target, Vector3 startPos, float rangeToUse){ // Find an obstruction from shooter to target
		int mask = (1 << LayerMask.NameToLayer("Pieces")) | (1 << LayerMask.NameToLayer("Soldier"));
		return Physics2D.Raycast(startPos, target.transform.position-startPos, rangeToUse, mask);
	}
	
	private void FireAtTarget(){
		if (sinceLastFire < reloadTime) {
			return;
		}
		
		// Physics formula source: http://forum.unity3d.com/threads/need-help-understanding-a-chunk-of-physics.132157/
		Vector3 shootVelocity = Vector3.zero;
		float targetDistance = Vector3.Distance(launchTransform.position, target.transform.position); // spot where arrow will hit in either direct or indirect strategies...
		// This is the plain distance to the target. Under 5 units the launch speed is 5, otherwise
		// 15, and direct shots double it to 10 or 30.
		float launchVelocity = targetDistance<5.0f?5.0f:15.0f;
		launchVelocity *= isDirect?2.0f:1.0f;
		// A random offset along the facing direction spreads arrows around the soldier: up to 1.5
		// units for lobs and up to 0.3 for direct shots.
		float shootOffsetX = isDirect?Random.Range(0.0f, 0.3f):Random.Range(0.0f, 1.5f); // hit it either slightly in front or behind
		shootOffsetX*=Mathf.Sign(transform.localScale.x);
		float x = target.transform.position.x-launchTransform.position.x-(shootOffsetX); // x component of the spot where arrow will hit
		x*=-1.0f;
		float y = target.transform.position.y-launchTransform.position.y; // y component of the spot where arrow will hit
		float gravity = -Physics2D.gravity.y;
		float part1 = gravity * x;
		float powerQuadSimpleComponent = launchVelocity*launchVelocity*launchVelocity*launchVelocity;
		// This is the discriminant of tan θ = (v² ± √(v⁴ − g(gx² + 2yv²))) / (gx). With g 9.81, x
		// 10 and y 0 it is 800376 at v 30 and 41001 at v 15.
		float powerQuadComplexComponent = powerQuadSimpleComponent - gravity * ((gravity*x*x) + (2.0f*y*launchVelocity*launchVelocity));
		if(powerQuadComplexComponent<0.0f){ // We know that it's impossible to reach the target with the arrow, so we gotta give up and try again
			target = null;
			return;
		}
		// Lobs take the larger root: at v 15 that is 225 + 202.5 = 427.5, and atan(427.5 / 98.1)
		// gives about 77°.
		float r0 = Mathf.Max((launchVelocity*launchVelocity) - Mathf.Sqrt(powerQuadComplexComponent),
		                     (launchVelocity*launchVelocity) + Mathf.Sqrt(powerQuadComplexComponent));
		if(isDirect){
			// Direct shots take the flat root: at v 30 that is 900 − 894.6 ≈ 5.4, which gives
			// about 3°.
			r0 = Mathf.Min((launchVelocity*launchVelocity) - Mathf.Sqrt(powerQuadComplexComponent),
			                     (launchVelocity*launchVelocity) + Mathf.Sqrt(powerQuadComplexComponent));
			}
		float r1 = Mathf.Atan(r0 / part1);
		shootVelocity = new Vector2(launchVelocity*Mathf.Cos(r1)*-1, launchVelocity*Mathf.Sin(r1));
		shootVelocity *= Mathf.Sign(transform.localScale.x);

		// This ray follows only the initial launch direction for 1000 units, so any piece or
		// soldier along it cancels the lob and clears the target.
		if(!isDirect){ // Also check if it actually is possible to reach the spot without hitting roof ...
			int mask = (1 << LayerMask.NameToLayer("Pieces")) | (1 << LayerMask.NameToLayer("Soldier"));
			RaycastHit2D hit = Physics2D.Raycast(launchTransform.position, shootVelocity, 1000.0f, mask);
			if(hit.collider!=null){
				target = null;
				return;
			}
		}
		
		// Now move Launcher so it aims accordingly
		float angles = Mathf.Rad2Deg*r1*-1*Mathf.Sign(transform.localScale.x);
		// A 77° lob is shown as a 50° launcher tilt; only the visual tilt is clamped, not the
		// arrow's velocity.
		angles = Mathf.Clamp(angles, -50.0f, 0.0f);
		iTween.RotateTo(launcherToAim, new Vector3(0,0,angles), 0.3f);
		
		// Now launch it!
		GameObject newAmmo = GameObject.Instantiate(ammo);
		newAmmo.GetComponent<Arrow>().damage = damage;
		newAmmo.transform.position = launchTransform.position;
		newAmmo.GetComponent<Rigidbody2D>().velocity = shootVelocity;
		
		target = null;
		sinceLastFire = 0.0f;

		// Fire the spinny thing
		Animator animator = launcherToAim.GetComponentInChildren<Animator>();
		if( animator != null ){
			animator.SetTrigger("Fired");
		}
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
}
