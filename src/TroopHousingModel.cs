/*
 * Pairs a building id with an ammo type; saved under the separate troop key.
 */
using System;
using UnityEngine;


[System.Serializable]
public class TroopHousingModel
{
	public string buildingId;
	public AerialLauncher.AmmoType type;
}
