/*
 * Gives lazy access to the scene's UpgradeManager and looks up troop levels in its upgrade list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


public class UpgradeManager : MonoBehaviour 
{
	
	private static UpgradeManager singleton;	
	
	
	//----------------------------------------------------------------------------------------------
	// PUBLIC DATA FIELDS
	//----------------------------------------------------------------------------------------------
	[HideInInspector]
	public List<TroopUpgradeModel>	troopUpgrades = new List<TroopUpgradeModel>();

	//----------------------------------------------------------------------------------------------
	// PUBLIC METHODS
	//----------------------------------------------------------------------------------------------
	public static UpgradeManager GetSingleton()
	{
		// The scene is searched only while the cached reference is null; if no instance exists,
		// null is returned.
		if(singleton == null)
		{
			singleton = GameObject.FindObjectOfType<UpgradeManager>();	
		}
		
		return singleton;
	}
	
	public int GetTroopLevel(AerialLauncher.AmmoType soldierType)
	{
		foreach(TroopUpgradeModel troopUpgrade in troopUpgrades)
		{
			// The first entry with a matching type wins when types repeat.
			if(troopUpgrade.type == soldierType)
			{
				return troopUpgrade.level;
			}
		}
		
		// A type with no upgrade entry counts as level 1.
		return 1;
	}
	
}
