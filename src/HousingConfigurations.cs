/*
 * Sets a TroopHousing's capacity from the housing entry for its building type and 1-based level.
 */
using UnityEngine;
using System.Xml.Serialization;

public class HousingConfigurations
{
    public HousingConfigurations() { }
    public static void SetConfigs(TroopHousing housing, int level)
    {
        Configurations.HousingConfiguration configs = Configurations.GetSingleton().GetHousingConfigurations(housing.GetComponent<BuildingPiece>().type, level);

        housing.capacity = configs.capacity;
    }
}
