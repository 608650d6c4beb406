/*
 * Loads game balance data from two XML text resources into per-type, per-level lookup tables and
 * serves them through one lazily created instance. The first GetSingleton call runs the private
 * constructor, which deserializes the audio events and then the building schema. Every later call
 * reuses the same tables, so the resources are read once per run. The building schema is unpacked
 * into one dictionary per category, keyed by building type, piece type or ammo type, where list
 * index 0 holds level 1. The getters turn a 1-based level into that index, and the enabler queries
 * search one level's allow-lists for a given type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
using System.IO;

public class Configurations
{
    /// <summary>
    /// Null until the first GetSingleton call. After that it holds the only instance the code
    /// creates, since the constructor is private.
    /// </summary>
    private static Configurations singleton;
    /// <summary>
    /// Each dictionary below maps a type to its levels in file order, with index 0 as level 1. A
    /// key is added only together with its first level, so every stored list has at least one
    /// element.
    /// </summary>
    private Dictionary<BuildingPiece.BuildingType, List<BuildingConfiguration>> buildingConfigurations = new Dictionary<BuildingPiece.BuildingType, List<BuildingConfiguration>>();
    private Dictionary<ConstructionPiece.PieceType, List<PieceConfiguration>> pieceConfigurations = new Dictionary<ConstructionPiece.PieceType, List<PieceConfiguration>>();
    private Dictionary<BuildingPiece.BuildingType, List<StorageConfiguration>> storageConfigurations = new Dictionary<BuildingPiece.BuildingType, List<StorageConfiguration>>();
    private Dictionary<BuildingPiece.BuildingType, List<GeneratorConfiguration>> generatorConfigurations = new Dictionary<BuildingPiece.BuildingType, List<GeneratorConfiguration>>();
    private Dictionary<BuildingPiece.BuildingType, List<ConstructionEnablerConfiguration>> enablerConfigurations = new Dictionary<BuildingPiece.BuildingType, List<ConstructionEnablerConfiguration>>();
    private Dictionary<BuildingPiece.BuildingType, List<DefensiveConfiguration>> defensiveConfigurations = new Dictionary<BuildingPiece.BuildingType, List<DefensiveConfiguration>>();
    private Dictionary<BuildingPiece.BuildingType, List<HousingConfiguration>> housingConfigurations = new Dictionary<BuildingPiece.BuildingType, List<HousingConfiguration>>();
    private Dictionary<BuildingPiece.BuildingType, List<TrainingConfiguration>> trainingConfigurations = new Dictionary<BuildingPiece.BuildingType, List<TrainingConfiguration>>();

    /// <summary>
    /// The troop and ammo tables are keyed by AerialLauncher.AmmoType rather than by building type.
    /// </summary>
    private Dictionary<AerialLauncher.AmmoType, List<TroopConfiguration>> troopConfigurations = new Dictionary<AerialLauncher.AmmoType, List<TroopConfiguration>>();
    private Dictionary<AerialLauncher.AmmoType, List<AmmoConfiguration>> ammoConfigurations = new Dictionary<AerialLauncher.AmmoType, List<AmmoConfiguration>>();
    /// <summary>
    /// Combined view over troops and ammo through their shared base class, so callers can read
    /// cost, time and size without knowing which category a type belongs to. It is filled alongside
    /// troopConfigurations and ammoConfigurations during load, at the same indexes.
    /// </summary>
    private Dictionary<AerialLauncher.AmmoType, List<BaseTrainedConfiguration>> trainedConfigurations = new Dictionary<AerialLauncher.AmmoType, List<BaseTrainedConfiguration>>();

    /// <summary>
    /// Replaced wholesale by the list deserialized from the audio resource in
    /// LoadAudioConfigurations.
    /// </summary>
    private List<AudioEventConfiguration> audioEventConfigurations = new List<AudioEventConfiguration>();

    #region Classes
    /// <summary>
    /// Root object that the XmlSerializer builds from the building resource. With default XML
    /// mapping, the element names follow these field names, and each list collects one schema entry
    /// per type.
    /// </summary>
    public class ConfigSchema
    {
        public List<BuildingSchema> buildings = new List<BuildingSchema>();
        public List<PieceSchema> pieces = new List<PieceSchema>();
        public List<StorageSchema> storages = new List<StorageSchema>();
        public List<GeneratorSchema> generators = new List<GeneratorSchema>();
        public List<ConstructionEnablerSchema> enablers = new List<ConstructionEnablerSchema>();
        public List<DefensiveSchema> defensives = new List<DefensiveSchema>();
        public List<HousingSchema> housings = new List<HousingSchema>();
        public List<TrainingSchema> trainings = new List<TrainingSchema>();
        public List<TroopSchema> troops = new List<TroopSchema>();
        public List<AmmoSchema> ammos = new List<AmmoSchema>();
    }

    /// <summary>
    /// Each schema class pairs one type with its configPerLevel list, read in document order so
    /// that the first entry becomes level 1.
    /// </summary>
    public class BuildingSchema
    {
        public BuildingPiece.BuildingType type;
        public List<BuildingConfiguration> configPerLevel = new List<BuildingConfiguration>();
    }

    public class PieceSchema
    {
        public ConstructionPiece.PieceType type;
        public List<PieceConfiguration> configPerLevel = new List<PieceConfiguration>();
    }

    public class StorageSchema
    {
        public BuildingPiece.BuildingType type;
        public List<StorageConfiguration> configPerLevel = new List<StorageConfiguration>();
    }

    public class GeneratorSchema
    {
        public BuildingPiece.BuildingType type;
        public List<GeneratorConfiguration> configPerLevel = new List<GeneratorConfiguration>();
    }
    public class ConstructionEnablerSchema
    {
        public BuildingPiece.BuildingType type;
        public List<ConstructionEnablerConfiguration> configPerLevel = new List<ConstructionEnablerConfiguration>();
    }

    public class DefensiveSchema
    {
        public BuildingPiece.BuildingType type;
        public List<DefensiveConfiguration> configPerLevel = new List<DefensiveConfiguration>();
    }

    public class HousingSchema
    {
        public BuildingPiece.BuildingType type;
        public List<HousingConfiguration> configPerLevel = new List<HousingConfiguration>();
    }

    public class TrainingSchema
    {
        public BuildingPiece.BuildingType type;
        public List<TrainingConfiguration> configPerLevel = new List<TrainingConfiguration>();
    }

    public class TroopSchema
    {
        public AerialLauncher.AmmoType type;
        public List<TroopConfiguration> configPerLevel = new List<TroopConfiguration>();
    }

    public class AmmoSchema
    {
        public AerialLauncher.AmmoType type;
        public List<AmmoConfiguration> configPerLevel = new List<AmmoConfiguration>();
    }

    /// <summary>
    /// Root of the separate audio resource; only its single list is kept.
    /// </summary>
    public class AudioSchema
    {
        public List<AudioEventConfiguration> audioEventConfigurations;
    }

    public class AudioEventConfiguration
    {
        public string eventKey;
        public List<string> clipNames;
        public float volume;
        public float volumeVariation;
        public float pitchMod;
        public float pitchVariation;
    }

    public class BuildingConfiguration
    {
        public int buildingCost;
        public ResourceManager.ResourceType costResource;
        public Helper.TimeToWait buildingTime;
        public int hitPoints;
        public int mass;
    }

    /// <summary>
    /// PieceConfigurations copies hitpoints into the piece's forceToEndure and hingeMotorForce into
    /// hingeMotorTorque.
    /// </summary>
    public class PieceConfiguration
    {
        public int buildingCost;

        public int materialMultiplier;
        public int hitpoints;
        public float minForceToCount;
        public float hingeBreakForce;
        public float hingeBreakAngle;
        public float hingeMotorForce;
        public bool onlyVertical;

        /// <summary>
        /// Multiplied by the piece's vertical scale to give its Rigidbody2D mass.
        /// </summary>
        public float massPerMeter;
    }

    public class StorageConfiguration
    {
        public int capacity;
    }

    public class GeneratorConfiguration
    {
        public int capacity;
        public int incomePerHour;
    }

    /// <summary>
    /// The allow-lists for one enabler level, which the GetAllowed queries search; a type missing
    /// from a list counts as allowed zero times.
    /// </summary>
    public class ConstructionEnablerConfiguration
    {
        public List<AllowPieceConfiguration> piecesAllowed = new List<AllowPieceConfiguration>();
        public List<AllowBuildingConfiguration> buildingsAllowed = new List<AllowBuildingConfiguration>();
    }

    public class AllowPieceConfiguration
    {
        public ConstructionPiece.PieceType type;
        public int amount;
        public int maxLevel;
    }

    public class AllowBuildingConfiguration
    {
        public BuildingPiece.BuildingType type;
        public int amount;
        public int maxLevel;
    }

    public class DefensiveConfiguration
    {
        public float reloadTime;
        public float maxRange;
        public float minRange;
        public float damage;
        public float splashRadius;
        public bool supportInDirect;
        public bool supportDirect;
        public float explosiveForce;
    }

    public class HousingConfiguration
    {
        public int capacity;
    }

    public class TrainingConfiguration
    {
        public int capacity;
        /// <summary>
        /// Comma-separated AmmoType names as written in the XML. LoadBuildingConfigurations parses
        /// them into allowedUnitsArray, and that list is what TrainingConfigurations hands to the
        /// trainer.
        /// </summary>
        public string allowedUnits;
        /// <summary>
        /// Starts empty and is filled by the parse step during loading.
        /// </summary>
        [NonSerialized]
        public List<AerialLauncher.AmmoType> allowedUnitsArray = new List<AerialLauncher.AmmoType>();
    }

    /// <summary>
    /// Common cost, build time and size for troops and ammo, which lets trainedConfigurations hold
    /// both kinds in one list type.
    /// </summary>
    public abstract class BaseTrainedConfiguration
    {
        public int cost;
        public Helper.TimeToWait buildingTime;
        public int size;
    }

    public class TroopConfiguration : BaseTrainedConfiguration
    {
        public int hitpoints;
        public float damage;
        public float attackSpeed;
        public float movementSpeed;
    }

    /// <summary>
    /// Adds nothing to the base fields; it gives ammo levels their own list type when deserialized.
    /// </summary>
    public class AmmoConfiguration : BaseTrainedConfiguration
    {
    }
    #endregion

    /// <summary>
    /// Audio is loaded before building data. An exception in either load escapes GetSingleton
    /// before singleton is assigned, so the next call tries the whole load again.
    /// </summary>
    private Configurations() {
		LoadAudioConfigurations();
        LoadBuildingConfigurations();
    }

    /// <summary>
    /// Creates the instance on first use, which triggers both resource loads; the SetConfigs
    /// helpers go through here on every lookup.
    /// </summary>
    public static Configurations GetSingleton() {
        if (singleton == null) {
            singleton = new Configurations();
        }
        return singleton;
    }

    /// <summary>
    /// Returns the live list rather than a copy, so a change made by one caller is seen by all
    /// later callers.
    /// </summary>
    public List<AudioEventConfiguration> GetAudioEventConfigurations() {
        return this.audioEventConfigurations;
    }

    /// <summary>
    /// Builds a fresh dictionary holding each building type's first level. Index 0 always exists
    /// because a key is only added together with a level.
    /// </summary>
    public Dictionary<BuildingPiece.BuildingType, BuildingConfiguration> GetLevelOneConfigs() {
        Dictionary<BuildingPiece.BuildingType, BuildingConfiguration> result = new Dictionary<BuildingPiece.BuildingType, BuildingConfiguration>();
        foreach (KeyValuePair<BuildingPiece.BuildingType, List<BuildingConfiguration>> entry in this.buildingConfigurations)
        {
            result.Add(entry.Key, entry.Value[0]);
        }
        return result;
    }

    private string GetAudioConfigText() {
        // Resources.Load returns null when no asset has this name, and reading text from it then
        // throws.
        TextAsset dataAsset = (TextAsset)Resources.Load("AudioConfigurations");
        return dataAsset.text;
    }

    private void LoadAudioConfigurations()
    {
        // The resource text is written into a memory stream so that the serializer can read it as
        // a stream.
        XmlSerializer serializer = new XmlSerializer(typeof(AudioSchema));
        using (MemoryStream stream = new MemoryStream())
        {
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(GetAudioConfigText());
            // Flush pushes the buffered text into the stream; without it the stream could be empty
            // or cut short when parsing starts.
            writer.Flush();
            // Rewind after writing; otherwise deserialization would start at the end of the data.
            stream.Position = 0;
            AudioSchema config = serializer.Deserialize(stream) as AudioSchema;
            audioEventConfigurations = config.audioEventConfigurations;

        }
    }

    private string GetBuildingConfigText() {
        TextAsset dataAsset = (TextAsset)Resources.Load("BuildingConfigurations");
        return dataAsset.text;
    }

    /// <summary>
    /// Deserializes the building resource and spreads each schema list into its dictionary. Levels
    /// are appended, so a type listed twice keeps counting: two entries of 2 levels each give
    /// levels 1 to 4. A type whose configPerLevel is empty never gets a key, so later lookups for
    /// it throw KeyNotFoundException.
    /// </summary>
    private void LoadBuildingConfigurations()
    {
        XmlSerializer serializer = new XmlSerializer(typeof(ConfigSchema));
        using (MemoryStream stream = new MemoryStream())
        {
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(GetBuildingConfigText());
            writer.Flush();
            stream.Position = 0;
            ConfigSchema config = serializer.Deserialize(stream) as ConfigSchema;

            //building configurations
            foreach (BuildingSchema type in config.buildings)
            {
                BuildingPiece.BuildingType current = type.type;
                foreach (BuildingConfiguration levelConfig in type.configPerLevel)
                {
                    // Create the level list the first time this type yields a level.
                    if (!this.buildingConfigurations.ContainsKey(current))
                    {
                        this.buildingConfigurations[current] = new List<BuildingConfiguration>();
                    }
                    this.buildingConfigurations[current].Add(levelConfig);
                }
            }

            //pieces configurations
            foreach (PieceSchema type in config.pieces)
            {
                ConstructionPiece.PieceType current = type.type;
                foreach (PieceConfiguration levelConfig in type.configPerLevel)
                {
                    if (!this.pieceConfigurations.ContainsKey(current))
                    {
                        this.pieceConfigurations[current] = new List<PieceConfiguration>();
                    }
                    this.pieceConfigurations[current].Add(levelConfig);
                }
            }

            //storage configurations
            foreach (StorageSchema type in config.storages)
            {
                BuildingPiece.BuildingType current = type.type;
                foreach (StorageConfiguration levelConfig in type.configPerLevel)
                {
                    if (!this.storageConfigurations.ContainsKey(current))
                    {
                        this.storageConfigurations[current] = new List<StorageConfiguration>();
                    }
                    this.storageConfigurations[current].Add(levelConfig);
                }
            }

            //Energy producer configurations
            foreach (GeneratorSchema type in config.generators)
            {
                BuildingPiece.BuildingType current = type.type;
                foreach (GeneratorConfiguration levelConfig in type.configPerLevel)
                {
                    if (!this.generatorConfigurations.ContainsKey(current))
                    {
                        this.generatorConfigurations[current] = new List<GeneratorConfiguration>();
                    }
                    this.generatorConfigurations[current].Add(levelConfig);
                }
            }

            //Construction Enabler configurations
            foreach (ConstructionEnablerSchema type in config.enablers)
            {
                BuildingPiece.BuildingType current = type.type;
                foreach (ConstructionEnablerConfiguration levelConfig in type.configPerLevel)
                {
                    if (!this.enablerConfigurations.ContainsKey(current))
                    {
                        this.enablerConfigurations[current] = new List<ConstructionEnablerConfiguration>();
                    }
                    this.enablerConfigurations[current].Add(levelConfig);
                }
            }

            //Defensive Configurations
            foreach (DefensiveSchema type in config.defensives)
            {
                BuildingPiece.BuildingType current = type.type;
                foreach (DefensiveConfiguration levelConfig in type.configPerLevel)
                {
                    if (!this.defensiveConfigurations.ContainsKey(current))
                    {
                        this.defensiveConfigurations[current] = new List<DefensiveConfiguration>();
                    }
                    this.defensiveConfigurations[current].Add(levelConfig);
                }
            }

            //Housing Configurations
            foreach (HousingSchema type in config.housings)
            {
                BuildingPiece.BuildingType current = type.type;
                foreach (HousingConfiguration levelConfig in type.configPerLevel)
                {
                    if (!this.housingConfigurations.ContainsKey(current))
                    {
                        this.housingConfigurations[current] = new List<HousingConfiguration>();
                    }
                    this.housingConfigurations[current].Add(levelConfig);
                }
            }

            //Training Configurations
            foreach (TrainingSchema type in config.trainings)
            {
                BuildingPiece.BuildingType current = type.type;
                foreach (TrainingConfiguration levelConfig in type.configPerLevel)
                {
                    if (!this.trainingConfigurations.ContainsKey(current))
                    {
                        this.trainingConfigurations[current] = new List<TrainingConfiguration>();
                        
                    }
                    // Each comma-separated name is parsed into an AmmoType and appended in order.
                    // A name that Enum.Parse doesn't recognize throws and aborts the whole load,
                    // and a missing allowedUnits value makes Split throw.
                    foreach (string unit in levelConfig.allowedUnits.Split(','))
                    {
                        AerialLauncher.AmmoType? ammo = (AerialLauncher.AmmoType)Enum.Parse(typeof(AerialLauncher.AmmoType), unit);
                        if (ammo != null)
                        {
                            levelConfig.allowedUnitsArray.Add(ammo.Value);
                        }
                    }
                    this.trainingConfigurations[current].Add(levelConfig);
                }
            }

            //Troop Configurations
            foreach (TroopSchema type in config.troops)
            {
                AerialLauncher.AmmoType current = type.type;
                foreach (TroopConfiguration levelConfig in type.configPerLevel)
                {
                    if (!this.troopConfigurations.ContainsKey(current))
                    {
                        this.troopConfigurations[current] = new List<TroopConfiguration>();
                        // The combined trained table gets a new list at the same moment the troop
                        // table first sees the type. Each troop level is then added to both, which
                        // keeps their indexes aligned.
                        this.trainedConfigurations[current] = new List<BaseTrainedConfiguration>();

                    }
                    this.troopConfigurations[current].Add(levelConfig);
                    this.trainedConfigurations[current].Add(levelConfig);
                }
            }

            //Ammo Configurations
            foreach (AmmoSchema type in config.ammos)
            {
                AerialLauncher.AmmoType current = type.type;
                foreach (AmmoConfiguration levelConfig in type.configPerLevel)
                {
                    if (!this.ammoConfigurations.ContainsKey(current))
                    {
                        this.ammoConfigurations[current] = new List<AmmoConfiguration>();
                        // Same pairing for ammo: the combined list is created when the ammo table
                        // first sees the type, and each level goes into both.
                        this.trainedConfigurations[current] = new List<BaseTrainedConfiguration>();

                    }
                    this.ammoConfigurations[current].Add(levelConfig);
                    this.trainedConfigurations[current].Add(levelConfig);

                }
            }

        }
    }

    /// <summary>
    /// Levels are 1-based, so level 3 reads index 2. Level 0, or a level above MaxLevel, throws
    /// ArgumentOutOfRangeException, and a type with no stored levels throws KeyNotFoundException.
    /// The getters below follow the same rule.
    /// </summary>
    public BuildingConfiguration GetBuildingConfigurations(BuildingPiece.BuildingType type, int level) {
        return this.buildingConfigurations[type][level - 1];
    }

    public PieceConfiguration GetPieceConfigurations(ConstructionPiece.PieceType type, int level)
    {
        return this.pieceConfigurations[type][level - 1];
    }

    public GeneratorConfiguration GetGeneratorConfigurations(BuildingPiece.BuildingType type, int level)
    {
        return this.generatorConfigurations[type][level - 1];
    }

    public StorageConfiguration GetStorageConfigurations(BuildingPiece.BuildingType type, int level)
    {
        return this.storageConfigurations[type][level - 1];
    }

    public DefensiveConfiguration GetDefensiveTowerConfigurations(BuildingPiece.BuildingType type, int level)
    {
        return this.defensiveConfigurations[type][level - 1];
    }

    public HousingConfiguration GetHousingConfigurations(BuildingPiece.BuildingType type, int level)
    {
        return this.housingConfigurations[type][level - 1];
    }

    public TrainingConfiguration GetTrainingConfigurations(BuildingPiece.BuildingType type, int level)
    {
        return this.trainingConfigurations[type][level - 1];
    }

    public TroopConfiguration GetTroopConfigurations(AerialLauncher.AmmoType type, int level)
    {
        return this.troopConfigurations[type][level - 1];
    }

    /// <summary>
    /// Reads the ammo table and returns the entry as its base type.
    /// </summary>
    public BaseTrainedConfiguration GetAmmoConfigurations(AerialLauncher.AmmoType type, int level)
    {
        return this.ammoConfigurations[type][level - 1];
    }

    /// <summary>
    /// Serves both troop and ammo types through the combined table.
    /// </summary>
    public BaseTrainedConfiguration GetBaseTrainedConfigurations(AerialLauncher.AmmoType type, int level)
    {
        return this.trainedConfigurations[type][level - 1];
    }

    /// <summary>
    /// The number of stored levels equals the highest valid 1-based level.
    /// </summary>
    public int MaxLevel(BuildingPiece.BuildingType type) {
        return this.buildingConfigurations[type].Count;
    }

    public int MaxLevel(ConstructionPiece.PieceType type)
    {
        return this.pieceConfigurations[type].Count;
    }

    /// <summary>
    /// Finds the enabler building's configuration at its level and returns the amount from the
    /// first allow entry matching typeToCheck, or 0 when that type isn't listed. Throws when
    /// buildingType has no enabler configuration or the level is out of range.
    /// </summary>
    public int GetAllowedBuildingsAmount(BuildingPiece.BuildingType buildingType, int buildingLevel, BuildingPiece.BuildingType typeToCheck) {
        List<AllowBuildingConfiguration> allowedBuildings = this.enablerConfigurations[buildingType][buildingLevel - 1].buildingsAllowed;
        foreach (AllowBuildingConfiguration allowed in allowedBuildings) {
            if (allowed.type == typeToCheck) {
                return allowed.amount;
            }
        }
        return 0;
    }

    /// <summary>
    /// Same search as the amount query, but returns the highest level allowed; it also returns 0
    /// when the type isn't listed.
    /// </summary>
    public int GetAllowedBuildingsLevel(BuildingPiece.BuildingType buildingType, int buildingLevel, BuildingPiece.BuildingType typeToCheck)
    {
        List<AllowBuildingConfiguration> allowedBuildings = this.enablerConfigurations[buildingType][buildingLevel - 1].buildingsAllowed;
        foreach (AllowBuildingConfiguration allowed in allowedBuildings)
        {
            if (allowed.type == typeToCheck)
            {
                return allowed.maxLevel;
            }
        }
        return 0;
    }

    /// <summary>
    /// Piece version of the amount query, searching the level's piecesAllowed list.
    /// </summary>
    public int GetAllowedPiecesAmount(BuildingPiece.BuildingType buildingType, int buildingLevel, ConstructionPiece.PieceType typeToCheck)
    {
        List<AllowPieceConfiguration> allowedPieces = this.enablerConfigurations[buildingType][buildingLevel - 1].piecesAllowed;
        foreach (AllowPieceConfiguration allowed in allowedPieces)
        {
            if (allowed.type == typeToCheck)
            {
                return allowed.amount;
            }
        }
        return 0;
    }

    /// <summary>
    /// Piece version of the max-level query; 0 when the piece type isn't listed.
    /// </summary>
    public int GetAllowedPiecesLevel(BuildingPiece.BuildingType buildingType, int buildingLevel, ConstructionPiece.PieceType typeToCheck)
    {
        List<AllowPieceConfiguration> allowedPieces = this.enablerConfigurations[buildingType][buildingLevel - 1].piecesAllowed;
        foreach (AllowPieceConfiguration allowed in allowedPieces)
        {
            if (allowed.type == typeToCheck)
            {
                return allowed.maxLevel;
            }
        }
        return 0;
    }
}
