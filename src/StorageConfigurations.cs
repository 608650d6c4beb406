/*
 * Sets a ResourceStorage's capacity from the storage entry for its building type and 1-based
 * level.
 */
using UnityEngine;
using System.Xml.Serialization;

public class StorageConfigurations
{
    public StorageConfigurations() { }
    public static void SetConfigs(ResourceStorage storage, int level)
    {
        Configurations.StorageConfiguration configs = Configurations.GetSingleton().GetStorageConfigurations(storage.GetComponent<BuildingPiece>().type, level);

        storage.capacity = configs.capacity;
    }
}
