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
		Configurations.BuildingConfiguration buildingConfigurations = Configurations.GetSingleton().GetBuildingConfigurations(build.type, level);
		build.costResource = buildingConfigurations.costResource;
		build.buildingCost = buildingConfigurations.buildingCost;
		build.buildingTime = buildingConfigurations.buildingTime.ToInt();
		// For example, hitPoints 100 gives forceToEndure 300 and room content health 200.
		build.forceToEndure = buildingConfigurations.hitPoints * 3f;
		build.roomContentHealth = buildingConfigurations.hitPoints * 2f;
		build.GetComponent<Rigidbody2D>().mass = buildingConfigurations.mass * 1.5f;
		// At max level, upgradeCost and upgradeTime are left unchanged.
		if (level < BuildingConfigurations.MaxLevel(build))
		{
			Configurations.BuildingConfiguration buildingConfigurations2 = Configurations.GetSingleton().GetBuildingConfigurations(build.type, level + 1);
			build.upgradeCost = buildingConfigurations2.buildingCost;
			build.upgradeTime = buildingConfigurations2.buildingTime.ToInt();
		}
	}
}
