/*
 * Copies the defensive stats for a tower's building type and level from the shared Configurations
 * tables onto its ShootingDefense component.
 */
using UnityEngine;
using System.Xml.Serialization;

public class DefensiveConfigurations
{
    public DefensiveConfigurations() { }
    public static void SetConfigs(ShootingDefense tower, int level)
    {
        // The type comes from the BuildingPiece on the same object, and the level is 1-based.
        Configurations.DefensiveConfiguration configs = Configurations.GetSingleton().GetDefensiveTowerConfigurations(tower.GetComponent<BuildingPiece>().type, level);

        tower.reloadTime = configs.reloadTime;
        tower.minRange = configs.minRange;
        tower.maxRange = configs.maxRange;
        tower.damage = configs.damage;
        tower.splashRadius = configs.splashRadius;
        tower.supportInDirect = configs.supportInDirect;
        tower.supportDirect = configs.supportDirect;
        tower.explosiveForce = configs.explosiveForce;
    }
}
