/*
 * Copies a building type's values for one level from the Configurations singleton onto a
 * BuildingPiece, scaling hit points and mass. Below max level it also copies the next level's cost
 * and time as upgrade values.
 */
using UnityEngine;

public class BuildingConfigurations
{
	public static int MaxLevel(BuildingPiece build)
	{
		return Configurations.GetSingleton().MaxLevel(build.type);
	}

	public static void SetConfigs(BuildingPiece build, int level)
	{
		Configurations.BuildingConfiguration levelConfig = Configurations.GetSingleton().GetBuildingConfigurations(build.type, level);
		build.costResource = levelConfig.costResource;
		build.buildingCost = levelConfig.buildingCost;
		build.buildingTime = levelConfig.buildingTime.ToInt();
		// For example, hitPoints 100 gives forceToEndure 300 and room content health 200.
		build.forceToEndure = levelConfig.hitPoints * 3f;
		build.roomContentHealth = levelConfig.hitPoints * 2f;
		build.GetComponent<Rigidbody2D>().mass = levelConfig.mass * 1.5f;
		// At max level, upgradeCost and upgradeTime are left unchanged.
		if (level < BuildingConfigurations.MaxLevel(build))
		{
			Configurations.BuildingConfiguration nextLevelConfig = Configurations.GetSingleton().GetBuildingConfigurations(build.type, level + 1);
			build.upgradeCost = nextLevelConfig.buildingCost;
			build.upgradeTime = nextLevelConfig.buildingTime.ToInt();
		}
	}
}
