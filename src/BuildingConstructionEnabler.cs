/*
 * Reports how many buildings of a requested type may exist, and up to which level, by asking the
 * shared Configurations for limits keyed on this object's own BuildingPiece type and current
 * level.
 */
using UnityEngine;

[RequireComponent(typeof(BuildingPiece))]
public class BuildingConstructionEnabler : ConstructionEnabler
{
	public override int GetAllowedAmount(BuildingPiece.BuildingType buildingType)
	{
		BuildingPiece thisBuilding = GetComponent<BuildingPiece>();
		return Configurations.GetSingleton().GetAllowedBuildingsAmount(thisBuilding.type, thisBuilding.buildingLevel, buildingType);
	}

	public override int GetAllowedLevel(BuildingPiece.BuildingType buildingType)
	{
		BuildingPiece thisBuilding = GetComponent<BuildingPiece>();
		return Configurations.GetSingleton().GetAllowedBuildingsLevel(thisBuilding.type, thisBuilding.buildingLevel, buildingType);
	}

}
