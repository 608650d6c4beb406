// The castle in the Main view, collecting resources and playing offline.
extern alias server;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

using Resource = GameViewData.Resource;

public class CastleTests : GameWorld
{
    /// <summary>Runs until the Main scene is loaded and the castle shows.</summary>
    internal static void ReachMain()
    {
        // The scene loads before the castle is built and shown, so the two waits run in this
        // order.
        Assert.True(RunUntil(() => Application.loadedLevelName == "Main"));
        Assert.True(RunUntil(CastleShown));
    }

    /// <summary>
    /// This name hides UnityEngine.Resources, which is why loading assets below uses the full name.
    /// </summary>
    static ResourceManager Resources { get { return ResourceManager.GetSingleton(); } }

    /// <summary>
    /// Rounds to 2 decimals. Adding 0.0 turns -0 into +0, so F(-0.001) gives "0" and not "-0".
    /// F(2.5) gives "2.5".
    /// </summary>
    static string F(float value) { return (Math.Round(value, 2) + 0.0).ToString("0.##", CultureInfo.InvariantCulture); }

    // What a castle's data says, one line per point, piece and room, with their joints.
    static IEnumerable<string> Describe(SaveGameStateManager.ConstructionData data)
    {
        // Describes each point, piece and room as one line of text. Assert.Equal then compares two
        // castles line by line and in order, so any reordering also counts as a difference.
        foreach (ConnectionPointModel p in data.connectionPoints)
            yield return "point " + p.id + " " + F(p.posX) + "," + F(p.posY) + " foundation " + p.isFoundation + " pieces " + string.Join("/", p.pieces)
                + " hinge " + p.hingeJoints.Select(j => j.connectedBodyId).FirstOrDefault() // outside Build the others become piece-to-piece joints
                + " rooms " + string.Join("/", p.buildingJoints.Select(j => j.connectedBodyId + "@" + F(j.jointConnectedAnchorX) + "," + F(j.jointConnectedAnchorY)))
                + " points " + string.Join("/", p.jointToJoints.Select(j => j.connectedBodyId));
        foreach (PieceModel p in data.pieces)
            yield return "piece " + p.id + " " + p.pieceType + " level " + p.level + " " + F(p.posX) + "," + F(p.posY) + " length " + F(p.scaleY) + " " + p.startPointId + "-" + p.endPointId;
        foreach (BuildingModel b in data.buildings)
            yield return "room " + b.id + " " + b.buildingType + " level " + b.level + " " + F(b.posX) + "," + F(b.posY) + " built " + b.isBuilt
                + " points " + string.Join("/", b.points) + " joints " + string.Join("/", b.unbreakableJoints.Select(j => j.connectedBodyId));
    }

    /// <summary>
    /// Describes each generator, storage, housing and training entry as one line.
    /// </summary>
    static IEnumerable<string> Describe(SaveGameStateManager.EconomyData data)
    {
        foreach (GeneratorModel g in data.generators)
            yield return "generator " + g.buildingId + " " + g.resourceType + " " + g.gatherTimestamp;
        foreach (StorageModel s in data.storages)
            yield return "storage " + s.buildingId + " " + s.resourceType;
        foreach (TroopHousingModel h in data.troopHousings)
            yield return "housing " + h.buildingId + " " + h.type;
        foreach (TroopTrainingModel t in data.troopTrainings)
            yield return "training " + t.buildingId + " " + t.trainingStarted + " " + string.Join("/", t.queuedTroops);
    }

    /// <summary>
    /// Single throws unless exactly one label shows this resource.
    /// </summary>
    static Text ResourceLabel(Resource resource) { return UnityEngine.Object.FindObjectsOfType<UIResourceLabel>().Single(l => l.resource == resource).label; }

    [Fact]
    public void MainShowsTheLoadedCastleResourcesAndPlayerInfo()
    {
        StartPastTutorial("Carol");
        Host.RunFor(1);

        ConstructionSingleton castle = ConstructionSingleton.GetSingleton();
        SaveGameStateManager.ConstructionData loaded = StaticGameUtility.castleData;
        Assert.Equal(loaded.connectionPoints.Count, castle.GetComponentsInChildren<ConnectionPoint>().Length);
        Assert.Equal(loaded.pieces.Count, castle.GetComponentsInChildren<ConstructionPiece>().Length);
        Assert.Equal(loaded.buildings.Count, castle.GetComponentsInChildren<BuildingPiece>().Length);
        BuildingPiece generator = castle.GetComponentsInChildren<BuildingPiece>().Single(b => b.id == "room-gold-generator");
        Assert.Equal(new Vector3(-4, -2, 0), generator.transform.position);
        Assert.Equal(BuildingPiece.BuildingType.GOLD_GENERATOR, generator.type);
        ConnectionPoint corner = castle.GetComponentsInChildren<ConnectionPoint>().Single(p => p.id == "point-4");
        // The point-4 corner's building joint holds the gold generator's body.
        Assert.Equal(generator.GetComponent<Rigidbody2D>(), corner.GetComponent<BreakableBuildingJointController>().controlledJoint.connectedBody);
        Assert.Contains(corner, generator.points);
        // Serializing the live castle gives back exactly the data it was loaded from.
        Assert.Equal(Describe(loaded), Describe(castle.SerializeConstruction()));
        Assert.Equal(Describe(StaticGameUtility.economyData), Describe(castle.SerializeEconomy()));

        int storageCap = Configurations.GetSingleton().GetStorageConfigurations(BuildingPiece.BuildingType.THRONE_ROOM, 1).capacity;
        Assert.Equal(storageCap, Resources.GetResourceCap(ResourceManager.ResourceType.GOLD));
        Assert.Equal(storageCap, Resources.GetResourceCap(ResourceManager.ResourceType.MANA));
        // Gold, mana and crystals start at 600, 400 and 100.
        Assert.Equal(new[] { 600, 400, 100 }, new[] { ResourceManager.ResourceType.GOLD, ResourceManager.ResourceType.MANA, ResourceManager.ResourceType.CRYSTAL }.Select(Resources.GetAmount));

        Assert.Equal("Carol", Find<UIPlayerInfoLabel>().label.text);
        Assert.Equal("600", ResourceLabel(Resource.Gold).text);
        // The bar's fill is 600 divided by the cap, checked to 3 decimals.
        Assert.Equal(600f / storageCap, UnityEngine.Object.FindObjectsOfType<UIResourceBar>().Single(b => b.resource == Resource.Gold).image.fillAmount, 3);
        Assert.Equal(600, Find<GameViewData>().currentGold);
        Assert.Equal(storageCap.ToString(), ResourceLabel(Resource.GoldCap).text);
        Assert.Equal("400", ResourceLabel(Resource.Mana).text);
        Assert.Equal(storageCap.ToString(), ResourceLabel(Resource.ManaCap).text);
        Assert.Equal("100", ResourceLabel(Resource.Crystal).text);
        Assert.Equal(StaticGameUtility.castleLevel.ToString(), ResourceLabel(Resource.CastleLevel).text);
        Assert.Equal(1, StaticGameUtility.castleLevel);
        float[] xs = castle.GetComponentsInChildren<DestroyablePiece>().Select(p => p.transform.position.x).ToArray();
        // The camera is centred on the midpoint between the leftmost and rightmost pieces.
        Assert.Equal((xs.Min() + xs.Max()) / 2, Camera.main.transform.position.x, 2);
    }

    [Fact]
    public void ACastleSavedFromMainComesBackWithItsRoomsPointsAndJoints()
    {
        StartPastTutorial("Hank");
        List<string> loaded = Describe(StaticGameUtility.castleData).ToList();
        // Requests a save and gives it one frame before the restart.
        SaveGameStateManager.GetSingleton().OnCastleChanged(true);
        Host.Frame();

        Restart();
        Application.LoadLevel(Scenes.First);
        ReachMain();
        Assert.Equal(loaded, Describe(StaticGameUtility.castleData));
        BuildingPiece throne = ConstructionSingleton.GetSingleton().GetComponentsInChildren<BuildingPiece>().Single(b => b.id == "room-throne");
        // All 4 of the throne's points come back jointed to the throne's body.
        Assert.Equal(4, throne.points.Count(p => p.GetComponent<BreakableBuildingJointController>().controlledJoint.connectedBody == throne.GetComponent<Rigidbody2D>()));
    }

    static ResourceGenerator GoldGenerator()
    {
        return ConstructionSingleton.GetSingleton().GetComponentsInChildren<ResourceGenerator>().Single(g => g.resourceType == ResourceManager.ResourceType.GOLD);
    }

    [Fact]
    public void TappingAGeneratorCollectsItsIncomeAndTheServerKeepsIt()
    {
        StartPastTutorial("Dave");
        Tap(GoldGenerator().gameObject);
        // The first tap adds the generator's full capacity to the 600 gold.
        Assert.Equal(600 + GoldGenerator().capacity, Gold); // never gathered: full
        Host.RunFor(2.5f);

        Restart();
        Application.LoadLevel(Scenes.First);
        ReachMain();
        Assert.Equal(600 + GoldGenerator().capacity, Gold);
        // After the reload the generator holds at most 9, which is below the 10 that a tap would
        // collect.
        Assert.InRange(GoldGenerator().Count(), 0, 9);
    }

    [Fact]
    public void IncomeIsRateTimesTimeCappedByCapacityAndStorageAndNoneBelowTen()
    {
        StartPastTutorial("Erin");
        ResourceGenerator generator = GoldGenerator();
        Tap(generator.gameObject);
        int gold = Gold;
        int perHour = generator.resourcesPerHour, capacity = generator.capacity, cap = Resources.GetResourceCap(ResourceManager.ResourceType.GOLD);

        // The clock moves ahead by the time that yields 5 gold. 5 is below ten, so the tap
        // collects nothing.
        Helper.debugJumpedTime += 5 * 3600.0 / perHour;
        Tap(generator.gameObject);
        Assert.Equal(gold, Gold);
        // Another 195 worth brings the total to 200.
        Helper.debugJumpedTime += 195 * 3600.0 / perHour;
        Tap(generator.gameObject, Screen.width / 4); // a drag moves the camera and collects nothing
        Assert.Equal(gold, Gold);

        Tap(generator.gameObject);
        // The tap collects 200, and real time that has passed can add up to 2 more.
        Assert.InRange(Gold - gold, 200, 202);

        gold = Gold;
        Helper.debugJumpedTime += 3600.0 * 10;
        Tap(generator.gameObject);
        // Ten hours fill the generator, so the tap adds exactly its capacity.
        Assert.Equal(gold + capacity, Gold);
        // A second full load would go over the storage cap.
        Assert.True(Gold + capacity > cap);
        Helper.debugJumpedTime += 3600.0 * 10;
        Tap(generator.gameObject);
        // The next collection is cut at the cap.
        Assert.Equal(cap, Gold);
    }
    // Offline: the start with networking off and no server, of a player past the tutorial.
    static void StartOffline()
    {
        // Networking is turned off and the server stopped before loading, and the tutorial is
        // marked done first so the game goes straight to Main.
        NetworkManager.NETWORKING_ENABLED = false;
        server::GameServerStandIn.GameServerHost.Stop();
        PlayerPrefs.SetString("tutorial_state", TutorialManager.TutorialState.Done.ToString());
        Application.LoadLevel(Scenes.First);
        ReachMain();
    }

    [Fact]
    public void OfflineTheCastleComesFromTheShippedDataAndIsKeptInPlayerPrefs()
    {
        StartOffline();
        Assert.Equal(600, Gold);
        // Offline, the castle stored in PlayerPrefs matches the shipped InitialConstructionData
        // asset.
        Assert.Equal(Describe(SaveGameStateManager.ParseXMLData<SaveGameStateManager.ConstructionData>(((TextAsset)UnityEngine.Resources.Load("InitialConstructionData")).text)),
            Describe(SaveGameStateManager.ParseXMLData<SaveGameStateManager.ConstructionData>(PlayerPrefs.GetString(SaveGameStateManager.constructionFilename))));
        Assert.Equal(ConstructionSingleton.GetSingleton().GetComponentsInChildren<BuildingPiece>().Length, StaticGameUtility.castleData.buildings.Count);
        Tap(GoldGenerator().gameObject);
        Host.RunFor(2.5f);

        Restart();
        StartOffline();
        // The collected gold survives an offline restart, and no server uid is set.
        Assert.Equal(600 + GoldGenerator().capacity, Gold);
        Assert.Equal(0, ClientConfig.uid);
    }

    [Fact]
    public void OfflineAnAttackTargetsThePlayersOwnCastle()
    {
        var castle = SaveGameStateManager.ParseXMLData<SaveGameStateManager.ConstructionData>(((TextAsset)UnityEngine.Resources.Load("InitialConstructionData")).text);
        // A built Sleeping Quarters is added, with a housing for a WHELP written below, before
        // StartOffline reads the prefs.
        castle.buildings.Add(new BuildingModel { id = "room-quarters", buildingType = BuildingPiece.BuildingType.SLEEPING_QUARTERS, posX = 20, posY = -2, isBuilt = true });
        PlayerPrefs.SetString(SaveGameStateManager.constructionFilename, Xml(castle));
        PlayerPrefs.SetString(SaveGameStateManager.economyFilename, ((TextAsset)UnityEngine.Resources.Load("InitialEconomyData")).text);
        PlayerPrefs.SetString(SaveGameStateManager.troopFilename, "<TroopData><troopHousings><TroopHousingModel><buildingId>room-quarters</buildingId>"
            + "<type>WHELP</type></TroopHousingModel></troopHousings></TroopData>");
        StartOffline();
        Click(UI, "Attack button");
        Assert.True(RunUntil(() => View == GameViewController.GameView.SelectTarget));
        Click(Find<UISelectTarget>(), "Random opponent");
        Assert.True(RunUntil(() => View == GameViewController.GameView.Attack));
        Assert.True(StaticGameUtility.targetCastle.isPve());
        // Offline the target is the player's own castle data, the very same object.
        Assert.Same(StaticGameUtility.castleData, StaticGameUtility.targetCastle.data);
    }
    [Fact]
    public void OnlyBuiltStoragesRaiseTheCapsAndAmountsAboveTheCapAreCut()
    {
        var castle = SaveGameStateManager.ParseXMLData<SaveGameStateManager.ConstructionData>(((TextAsset)UnityEngine.Resources.Load("InitialConstructionData")).text);
        var economy = SaveGameStateManager.ParseXMLData<SaveGameStateManager.EconomyData>(((TextAsset)UnityEngine.Resources.Load("InitialEconomyData")).text);
        // The storage is started at the current time and is not built.
        castle.buildings.Add(new BuildingModel { id = "room-gold-storage", buildingType = BuildingPiece.BuildingType.GOLD_STORAGE, posX = 20, posY = -2, buildingStartedTimestamp = Helper.GetTimestamp() });
        economy.storages.Add(new StorageModel { buildingId = "room-gold-storage", resourceType = ResourceManager.ResourceType.GOLD });
        // 2500 gold goes over the throne's cap, so only the cap is kept.
        economy.resourceMaterialModel.goldAmount = 2500;
        PlayerPrefs.SetString(SaveGameStateManager.constructionFilename, Xml(castle));
        PlayerPrefs.SetString(SaveGameStateManager.economyFilename, Xml(economy));
        StartOffline();
        int throneCap = Configurations.GetSingleton().GetStorageConfigurations(BuildingPiece.BuildingType.THRONE_ROOM, 1).capacity;
        Assert.Equal(throneCap, Resources.GetResourceCap(ResourceManager.ResourceType.GOLD));
        // Only the throne counts toward the cap until the storage is built.
        Assert.Equal(throneCap, Gold);

        // A day later, one frame lets the storage finish, and its capacity is added to the cap.
        Helper.debugJumpedTime += 24 * 3600;
        Host.Frame();
        Assert.Equal(throneCap + Configurations.GetSingleton().GetStorageConfigurations(BuildingPiece.BuildingType.GOLD_STORAGE, 1).capacity,
            Resources.GetResourceCap(ResourceManager.ResourceType.GOLD));
    }
}
