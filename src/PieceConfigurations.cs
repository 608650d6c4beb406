/*
 * Applies a piece level's stats to a ConstructionPiece and its Rigidbody2D, and reports how many
 * levels the piece type has.
 */
using UnityEngine;
using System.Xml.Serialization;

public class PieceConfigurations
{
    public PieceConfigurations() { }
    public static void SetConfigs(ConstructionPiece piece, int level)
    {
        Configurations.PieceConfiguration configs = Configurations.GetSingleton().GetPieceConfigurations(piece.type, level);
        
        piece.forceToEndure = configs.hitpoints;
        piece.hingeBreakAngle = configs.hingeBreakAngle;
        piece.hingeBreakForce = configs.hingeBreakForce;
        piece.hingeMotorTorque = configs.hingeMotorForce;
        piece.buildingCost = configs.buildingCost;
        piece.materialMultiplier = configs.materialMultiplier;
        piece.onlyVertical = configs.onlyVertical;
        // Mass scales with the vertical scale: a localScale.y of 2 and a massPerMeter of 1.5 give
        // a mass of 3.
        piece.GetComponent<Rigidbody2D>().mass = piece.transform.localScale.y * configs.massPerMeter;

        // At the top level there is no next entry, so upgradeMaterialMultiplier keeps whatever
        // value it already had.
        if (level < MaxLevel(piece))
        {
            Configurations.PieceConfiguration upgradeConfigs = Configurations.GetSingleton().GetPieceConfigurations(piece.type, level + 1);
            piece.upgradeMaterialMultiplier = upgradeConfigs.materialMultiplier;
        }
    }

    public static int MaxLevel(ConstructionPiece piece)
    {
        return Configurations.GetSingleton().MaxLevel(piece.type);
    }
}
