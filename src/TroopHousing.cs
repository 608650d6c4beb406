/*
 * Keeps a static registry of live troop housings and places trained troops into the first built,
 * non-upgrading housing with room. Room is measured in troop size units from the configurations.
 */
using System.Collections.Generic;
using UnityEngine;

public class TroopHousing : BuildingFeature {
    public int capacity;
    public List<AerialLauncher.AmmoType> housedTroops = new List<AerialLauncher.AmmoType>();
    /// <summary>
    /// Filled in Awake and emptied in OnDestroy, so it lists every live housing.
    /// </summary>
    private static List<TroopHousing> allHousings = new List<TroopHousing>();

    protected override void Awake() {
        base.Awake();
        allHousings.Add(this);
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        allHousings.Remove(this);
    }

    private void Start() {
        Init();
    }


    private void Init() {
        int currentLevel = GetBuilding().buildingLevel;
        HousingConfigurations.SetConfigs(this, currentLevel);
    }

	public int GetHousedCount() {
		int used = 0;
        foreach (var type in housedTroops) {
            // Size is read at the troop's current upgrade level.
            var cTrainedConfig = Configurations.GetSingleton().GetBaseTrainedConfigurations(type, UpgradeManager.GetSingleton().GetTroopLevel(type));
            used += cTrainedConfig.size;
        }
        return used;
    }

    public override bool OnClick() {
        return false;
    }

    bool DoHaveRoom(AerialLauncher.AmmoType type) {
        // The incoming troop's size is read at level 1, unlike the sizes already housed, which use
        // current levels.
        return (GetHousedCount() + Configurations.GetSingleton().GetBaseTrainedConfigurations(type, 1).size) <= capacity;
    }

    void HouseSoldier(AerialLauncher.AmmoType type) {
        housedTroops.Add(type);
    }

    public static bool HasRoom(AerialLauncher.AmmoType type) {
        foreach (var housing in allHousings) {
            // Unbuilt or upgrading housings are skipped both here and in House, so the two always
            // agree on the target.
            if (housing.isBuilt == false || housing.isUpgrading) {
                continue;
            }
            if (housing.DoHaveRoom(type)) {
                return true;
            }
        }
        return false;
    }

    public static void House(AerialLauncher.AmmoType type) {
        foreach (var housing in allHousings) {
            if (housing.isBuilt == false || housing.isUpgrading) {
                continue;
            }
            if (housing.DoHaveRoom(type)) {
                // First fit: the earliest registered housing with room takes the troop.
                housing.HouseSoldier(type);
                return;
            }
        }
    }




override public void AfterConstructed() {
        Init();
    }

    override public void StartConstruction() {
        Init();
    }

    override public void OnUpgradeFinished() {
        base.OnUpgradeFinished();
        Init();
    }
}
