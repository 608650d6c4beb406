/*
 * Contract for reporting how many buildings of a type are allowed, and at what level.
 */
using UnityEngine;

public abstract class ConstructionEnabler : MonoBehaviour
{
	public abstract int GetAllowedAmount(BuildingPiece.BuildingType buildingType);
	public abstract int GetAllowedLevel(BuildingPiece.BuildingType buildingType);
}
