/*
 * Base for every breakable piece. It keeps a static registry, gives each piece an id, and adds
 * damage to forceTaken from collisions and direct hits. Once forceTaken exceeds forceToEndure,
 * SolveDamage spawns rubble, plays the crash sound and calls DestroyPiece, which subclasses can
 * override. Every piece also reports itself as a Defender target tagged as a Wall.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class DestroyablePiece : InputObject, ITargetHandler
{
	public float forceTaken;

	// Set once the piece breaks, so that a later physics step before the destroy breaks it no more.
	private bool broken;

	public GameObject crashEffect;

	protected bool tutorialCantGoBelow25PercentHealth;

	protected bool tutorialCantTakeStructuralDamage;

	public string id;

	public string damagedSoundKey;

	public string crashSoundKey;

	protected abstract void OnDamageReceived(float damage);

	public abstract List<ConnectionPoint> GetPoints();

	/// <summary>
	/// This is the damage capacity: the piece breaks only when forceTaken is strictly greater than
	/// this value.
	/// </summary>
	public float forceToEndure = 10f;

	/// <summary>
	/// Collisions whose relative speed is at or below this value cause no damage.
	/// </summary>
	public float minForceToCount = 0.1f;

	private static List<DestroyablePiece> allPieces = new List<DestroyablePiece>();

	protected void Awake()
	{
		base.Awake ();
		DestroyablePiece.allPieces.Add(this);
	}
	
	protected void OnDestroy()
	{
		base.OnDestroy ();
		DestroyablePiece.allPieces.Remove(this);
	}
	
	public static  List<DestroyablePiece> GetAllPieces()
	{
		List<DestroyablePiece> result = new List<DestroyablePiece> ();
		
		for (int i = 0; i < DestroyablePiece.allPieces.Count; i++)
		{
			result.Add(DestroyablePiece.allPieces[i]);
		}
		return result;
	}
	protected virtual void Start()
	{
		// An empty id gets a new GUID. A null id stays null.
		if (this.id != null && this.id.Length == 0)
		{
			this.id = Guid.NewGuid().ToString();
		}
	}

	protected virtual void Update()
	{
		// A piece that falls below y -40 is destroyed with no effect or sound.
		if (base.transform.position.y < -40f)
		{
			this.DestroyPiece();
		}
	}

	public virtual void DoDeletePiece()
	{
	}
	/// <summary>
	/// Double-click deletes a piece only in BUILD view mode.
	/// </summary>
	protected override void DoOnDoubleClick()
	{
		if (GUIViewController.GetSingleton().currentViewMode != GUIViewController.ViewMode.BUILD)
		{
			return;
		}
		this.DoDeletePiece ();
	}


	protected virtual void OnCollisionEnter2D(Collision2D collision)
	{
		// Kinematic bodies and anything on the Soldier or SoldierFeet layers never cause collision
		// damage.
		if (GetComponent<Rigidbody2D>().isKinematic)
		{
			return;
		}
		if (collision.gameObject.layer == LayerMask.NameToLayer ("Soldier") || collision.gameObject.layer == LayerMask.NameToLayer ("SoldierFeet")) {
			return;
		}
		if (collision.relativeVelocity.magnitude > minForceToCount && !tutorialCantTakeStructuralDamage)
		{
			// Damage equals the relative speed of the collision. Mass is not used.
			float damage = collision.relativeVelocity.magnitude;
			// With the tutorial cap on, damage stops at 75% of capacity. For example, with
			// forceToEndure 10 and forceTaken 6, an impact of 3 is cut to 1.5, and once the total
			// reaches 7.5 further impacts are cut to 0.
			if (tutorialCantGoBelow25PercentHealth && damage + this.forceTaken > this.forceToEndure * 0.75f)
			{
				damage = Mathf.Max(0f, this.forceToEndure * 0.75f - this.forceTaken);
			}
			// The damaged sound plays only above 20% of capacity, so above 2 when forceToEndure is
			// 10.
			if (damage > this.forceToEndure * 0.2f && this.damagedSoundKey != string.Empty)
            {
                GameViewBehaviour.BroadcastToAllGameObjectsWithInterface<IPlaySoundHandler>(delegate(IPlaySoundHandler x, bool y)
                {
                    x.OnPlayWorldSoundEvent(this.damagedSoundKey, transform.position, 1f);
                    return;
                });
			}
			this.forceTaken += damage;
			this.OnDamageReceived(damage);
		}
	}
	/// <summary>
	/// Collision damage is only checked here, on a later physics step. HitDamage checks at once.
	/// </summary>
	public virtual void FixedUpdate()
	{
		this.SolveDamage ();
	}

	/// <summary>
	/// Direct hits skip the minimum-force threshold and the tutorial caps.
	/// </summary>
	public virtual void HitDamage(float damage, bool isStructural)
	{
		this.forceTaken += damage;
		this.OnDamageReceived (damage);
		if (damage > this.forceToEndure * 0.2f && this.damagedSoundKey != string.Empty)
        {
            GameViewBehaviour.BroadcastToAllGameObjectsWithInterface<IPlaySoundHandler>(delegate(IPlaySoundHandler x, bool y)
            {
                x.OnPlayWorldSoundEvent(this.damagedSoundKey, transform.position, 1f);
                return;
            });
		}
		this.SolveDamage();
	}


	public bool IsTargetable()
	{
		return true;
	}

	/// <summary>
	/// Returns true only if Wall is among the tags, so an empty list gives false.
	/// HasAllTargetingTags returns true only if every tag is Wall, so an empty list gives true.
	/// </summary>
	public bool HasAnyTargetingTag(params Target.TargetTag[] tags)
	{
		foreach (Target.TargetTag targetTag in tags)
		{
			if (targetTag == Target.TargetTag.Wall)
			{
				return true;
			}
		}
		return false;
	}
	
	public bool HasAllTargetingTags(params Target.TargetTag[] tags)
	{
		foreach (Target.TargetTag targetTag in tags)
		{
			if (targetTag != Target.TargetTag.Wall)
			{
				return false;
			}
		}
		return true;
	}
	
	public Target.Team GetTeam()
	{
		return Target.Team.Defender;
	}
	
	public GameObject GetGameObject()
	{
		// Unity's overloaded null check lets a destroyed piece return null here instead of
		// throwing.
		if (this == null)
		{
			return null;
		}
		return base.gameObject;
	}
	
	/// <summary>
	/// The rect has zero size and sits at the piece's position.
	/// </summary>
	public Rect GetAttackableRect()
	{
		return new Rect(base.transform.position.x, base.transform.position.y, 0f, 0f);
	}
	
	/// <summary>
	/// This goes through the virtual HitDamage, so subclass overrides also apply to attacks.
	/// </summary>
	public void ApplyDamage(float amount)
	{
		this.HitDamage(amount, true);
	}
	private void SolveDamage()
	{
		if (this.forceTaken > this.forceToEndure && !this.broken)
		{
			this.broken = true;
			// crashEffect only decides whether an effect appears. The effect that spawns is always
			// BuildingRubble at this position.
			if (this.crashEffect)
            {
                GameViewBehaviour.BroadcastToAllGameObjectsWithInterface<ISpawnEffectHandler>(delegate(ISpawnEffectHandler x, bool y)
				{
                    x.SpawnEffect(EffectManager.EffectType.BuildingRubble, transform.position, 1f, 0f);
					return;
				});
			}
			if (this.crashSoundKey != string.Empty)
            {
                GameViewBehaviour.BroadcastToAllGameObjectsWithInterface<IPlaySoundHandler>(delegate(IPlaySoundHandler x, bool y)
                {
                    x.OnPlayWorldSoundEvent(this.crashSoundKey, transform.position, 1f);
                    return;
                });
			}
			this.DestroyPiece();
		}
	}
	/// <summary>
	/// The validator sees the transform before Destroy, which is deferred to the end of the frame.
	/// </summary>
	protected virtual void DestroyPiece()
	{
		ConstructionValidator.MaybeReportInvalid(transform);

        UnityEngine.Object.Destroy(this.gameObject);
	}
}
