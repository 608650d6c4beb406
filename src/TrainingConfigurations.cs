/*
 * Gives a TroopTrainer the capacity and parsed list of allowed units for its building type and
 * level.
 */
using UnityEngine;
using System.Xml.Serialization;

public class TrainingConfigurations
{
    public TrainingConfigurations() { }
    public static void SetConfigs(TroopTrainer trainer, int level)
    {
        Configurations.TrainingConfiguration configs = Configurations.GetSingleton().GetTrainingConfigurations(trainer.GetComponent<BuildingPiece>().type, level);

        trainer.capacity = configs.capacity;
        // Assigns the configuration's own list, so every trainer of this type and level holds the
        // same list instance.
        trainer.allowedUnits = configs.allowedUnitsArray;
    }
}
