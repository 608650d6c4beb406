/*
 * Pairs an ammo type with an upgrade level that starts at 0.
 */
using System;

[System.Serializable]
public class TroopUpgradeModel
{
	public AerialLauncher.AmmoType type;
	public int level = 0;
}
