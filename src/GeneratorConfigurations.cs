/*
 * Applies a generator level's hourly income and capacity to a ResourceGenerator, finding the type
 * through its BuildingPiece.
 */
using UnityEngine;
using System.Xml.Serialization;

public class GeneratorConfigurations
{
    public GeneratorConfigurations() { }
    public static void SetConfigs(ResourceGenerator gen, int level)
    {
        Configurations.GeneratorConfiguration configs = Configurations.GetSingleton().GetGeneratorConfigurations(gen.GetComponent<BuildingPiece>().type, level);

        gen.resourcesPerHour = configs.incomePerHour;
        gen.capacity = configs.capacity;
    }
}
