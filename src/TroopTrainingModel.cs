/*
 * Saved training state for one building: start time and the ordered list of queued ammo types.
 */
using System;
using System.Collections.Generic;


[System.Serializable]
public class TroopTrainingModel
{
	public string buildingId;
	public double trainingStarted = 0.0f;
	public List<AerialLauncher.AmmoType> queuedTroops = new List<AerialLauncher.AmmoType>();
}
