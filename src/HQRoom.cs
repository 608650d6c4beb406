/*
 * Copies the building's level into the shared castle level after construction and after each
 * upgrade.
 */
using UnityEngine;

public class HQRoom : BuildingFeature {
    public override void AfterConstructed() {
        base.AfterConstructed();
        UpdateCastleLevel();
    }

    public override void OnUpgradeFinished() {
        base.OnUpgradeFinished();

        UpdateCastleLevel();
    }

    private void UpdateCastleLevel() {
        StaticGameUtility.castleLevel = this.GetBuilding().buildingLevel;
    }
}
