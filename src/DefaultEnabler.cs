/*
 * Allows exactly one throne room, at up to level 10, and nothing else.
 */
using UnityEngine;

public class DefaultEnabler : ConstructionEnabler {
	public override int GetAllowedAmount(BuildingPiece.BuildingType buildingType) {
		switch (buildingType) {
			case BuildingPiece.BuildingType.THRONE_ROOM:
				return 1;
			default:
				return 0;
		}
	}

	public override int GetAllowedLevel(BuildingPiece.BuildingType buildingType) {
		switch (buildingType) {
			case BuildingPiece.BuildingType.THRONE_ROOM:
				return 10;
			default:
				return 0;
		}
	}
}
