/*
 * Sends hit damage from a floor to the BuildingPiece above it in the hierarchy. The floor takes no
 * collision damage and has no points.
 */
using UnityEngine;
using System.Collections.Generic;
public class FloorPiece : DestroyablePiece
{
	private BuildingPiece building;

	protected override void Start()
	{
		base.Start();
		// The search covers this object and its parents. The result is looked up once and kept for
		// HitDamage.
		this.building = base.gameObject.GetComponentInParent<BuildingPiece>();
	}

	public void HitDamage(float damage, bool isStructural)
	{
		this.building.HitDamage(damage, isStructural);
	}

    protected override void OnCollisionEnter2D(Collision2D collision)
	{
	}

	public override List<ConnectionPoint> GetPoints ()
	{
		return new List<ConnectionPoint>();
	}

	protected override void OnDamageReceived (float damage)
	{
	}
}
