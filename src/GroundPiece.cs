/*
 * Makes the ground a DestroyablePiece that ignores collisions, hits and deletion, and cannot be
 * destroyed, not even when it falls below y -40. It has no points.
 */
using System.Collections.Generic;
using UnityEngine;

/**
 * Imitates a BuildingPiece for the ground without a room
 * and other unnecessary load
 */
public class GroundPiece : DestroyablePiece
{
	protected override void DestroyPiece() {}
	protected override void OnCollisionEnter2D(Collision2D collision) {}
    public override void HitDamage(float damage, bool isStructural) {}
	public override void DoDeletePiece() {}
	public override List<ConnectionPoint> GetPoints ()
	{
		return new List<ConnectionPoint>();
	}
	protected override void OnDamageReceived (float damage)
	{
	}
}
