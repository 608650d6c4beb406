/*
 * Houses one warrior, but only when TroopHousing reports room for it.
 */
using UnityEngine;

public class DebugScripts : MonoBehaviour {

	public void TrainBarbarian() {
		if (TroopHousing.HasRoom (AerialLauncher.AmmoType.WARRIOR)) {
			TroopHousing.House (AerialLauncher.AmmoType.WARRIOR);
		}
	}
}
