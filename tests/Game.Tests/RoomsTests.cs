// Jobs 8 (validate and confirm), 9 (inspect and upgrade a room), 10 (train troops) and 16 (crystals),
// each from its start through the game's own code; the Build and Validate scenes and the UI views
// these jobs use are set up here as the scenes would hold them.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

using GameView = GameViewController.GameView;

public class RoomsTests : GameWorld
{
    UIValidate validate;
    ConstructionValidator validator;

    public RoomsTests()
    {
        Host.AddScene("Build", () => Scenes.Castle(typeof(BuildGUIView), GUIViewController.ViewMode.BUILD));
        Host.AddScene("Validate", () => {
            Scenes.Castle(typeof(GUIViewController), GUIViewController.ViewMode.VALIDATE);
            validator = new GameObject("Validator", typeof(ConstructionValidator)).GetComponent<ConstructionValidator>();
            validator.posErrorAllowed = 0.5f;
            validator.rotErrorAllowed = 10;
            validator.secondsToWait = 2;
            validator.timeScaleForValidation = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
        });
    }

    static GameObject UIRoot { get { return UnityEngine.Object.FindObjectOfType<UITester>().gameObject; } }

    static T Part<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name, typeof(T));
        go.transform.SetParent(parent.transform, false);
        return go.GetComponent<T>();
    }

    static bool InScene(string scene, GameView view)
    {
        return View == view && Application.loadedLevelName == scene && ConstructionSingleton.GetSingleton() != null
            && ConstructionSingleton.GetSingleton().GetComponentsInChildren<BuildingPiece>().Length > 0;
    }

    static void Request(GameView view)
    {
        Assert.True(Scenes.register.RequestGameView(view, GameViewController.GameViewChangeSource.UI));
    }

    static int Gold { get { return ResourceManager.GetSingleton().GetAmount(ResourceManager.ResourceType.GOLD); } }

    static T PrefabPart<T>(GameObject prefab, string name) where T : Component
    {
        GameObject part = Host.Prefab(name, typeof(T));
        part.transform.SetParent(prefab.transform, false);
        return part.GetComponent<T>();
    }

    // The UI scene's HUD with its prefabs: room huds, the defense hud, weak point and crystal huds.
    static HudController AddHud()
    {
        var go = new GameObject("HUD");
        go.SetActive(false);
        go.transform.SetParent(UIRoot.transform, false);
        HudController hud = go.AddComponent<HudController>();
        hud.roomPrewarm = hud.unitPrewarm = hud.crystalPrewarm = 0;
        GameObject room = Host.Prefab("Room hud", typeof(Animator), typeof(UIRoomHud));
        UIRoomHud roomHud = room.GetComponent<UIRoomHud>();
        roomHud.buildingBar = PrefabPart<Image>(room, "Bar");
        roomHud.goldLabel = PrefabPart<Image>(room, "Gold");
        roomHud.manaLabel = PrefabPart<Image>(room, "Mana");
        roomHud.holdTimer = PrefabPart<Image>(room, "Hold");
        roomHud.buildingLabel = PrefabPart<Text>(room, "Building");
        roomHud.timeLabel = PrefabPart<Text>(room, "Time");
        roomHud.resourceAmountLabel = PrefabPart<Text>(room, "Amount");
        hud.roomHudPrefab = room;
        GameObject outline = Host.Prefab("Outline", typeof(UIRoomOutlineHud));
        UIRoomOutlineHud outlineHud = outline.GetComponent<UIRoomOutlineHud>();
        outlineHud.canvas = PrefabPart<Canvas>(outline, "Canvas");
        outlineHud.placed = PrefabPart<Image>(outline, "Placed");
        outlineHud.misplaced = PrefabPart<Image>(outline, "Misplaced");
        outlineHud.placedWip = PrefabPart<Image>(outline, "Placed wip");
        outlineHud.misplacedWip = PrefabPart<Image>(outline, "Misplaced wip");
        hud.roomOutlinePrefab = outline;
        hud.unitHudPrefab = Host.Prefab("Unit hud", typeof(UIUnitHud));
        hud.defenseHudPrefab = Host.Prefab("Defense hud", typeof(UIDefenseHud));
        GameObject weak = Host.Prefab("Weak point", typeof(UIWeakPointHud));
        weak.GetComponent<UIWeakPointHud>().label = PrefabPart<Text>(weak, "Label");
        weak.GetComponent<UIWeakPointHud>().exclamation = PrefabPart<Image>(weak, "Exclamation");
        hud.weakPointPrefab = weak;
        GameObject crystal = Host.Prefab("Crystal hud", typeof(Animator), typeof(UICrystalHud));
        crystal.GetComponent<UICrystalHud>().amountLabel = PrefabPart<Text>(crystal, "Amount");
        hud.crystalHudPrefab = crystal;
        go.SetActive(true);
        return hud;
    }

    static UIWeakPointHud[] WeakPoints(HudController hud)
    {
        return hud.GetComponentsInChildren<UIWeakPointHud>().Where(w => w.gameObject.activeSelf).ToArray();
    }

    void AddValidateView()
    {
        GameObject view = Scenes.View(UIRoot, GameView.Validate, typeof(Animator), typeof(UIValidate));
        validate = view.GetComponent<UIValidate>();
        validate.progressSlider = Part<Image>(view, "Progress");
        validate.waitingLabel = Part<Text>(view, "Waiting");
        validate.successBackButton = Part<Button>(view, "Back");
    }

    bool Ended(string trigger) { return validate.GetComponent<Animator>().GetBool(trigger); }

    static ConstructionPiece AnyWall() { return UnityEngine.Object.FindObjectsOfType<ConstructionPiece>().First(); }

    [Fact]
    public void ValidatedCastleIsConfirmedAppliedSavedAndBackInMain()
    {
        StartAndRegister("Vera");
        AddValidateView();
        HudController hud = AddHud();
        Request(GameView.Build);
        Assert.True(RunUntil(() => InScene("Build", GameView.Build)));
        ResourceManager.GetSingleton().AddToResource(ResourceManager.ResourceType.GOLD, -100);   // spent in the sketch
        Request(GameView.Validate);
        Assert.True(RunUntil(() => InScene("Validate", GameView.Validate)));
        Assert.True(RunUntil(() => validate.progressSlider.fillAmount > 0, 10));
        AnyWall().transform.position += new Vector3(0.3f, 0, 0);   // within the allowed error
        Assert.True(RunUntil(() => Ended("success"), 20));
        Assert.False(Ended("failure"));
        Assert.Equal(3, WeakPoints(hud).Length);
        Assert.All(WeakPoints(hud), w => Assert.Equal(GameViewBehaviour.GetLocalizedText("validate.weak_point.supporting"), w.label.text));

        validate.ConfirmCastle();
        Assert.True(RunUntil(() => InScene("Main", GameView.Main)));
        Assert.Equal(500, Gold);
        Host.RunFor(1);

        Restart();
        Application.LoadLevel(Scenes.First);
        Assert.True(RunUntil(CastleShown));
        Assert.Equal(500, Gold);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void MovedOrBrokenPieceFailsValidationShowsWeakPointsAndBackGoesToBuildWithTheSketch(bool broken)
    {
        StartAndRegister("Walt");
        AddValidateView();
        HudController hud = AddHud();
        Request(GameView.Build);
        Assert.True(RunUntil(() => InScene("Build", GameView.Build)));
        ResourceManager.GetSingleton().AddToResource(ResourceManager.ResourceType.GOLD, -100);
        Request(GameView.Validate);
        Assert.True(RunUntil(() => InScene("Validate", GameView.Validate)));
        Assert.True(RunUntil(() => validate.progressSlider.fillAmount > 0, 10));
        ConstructionPiece wall = AnyWall();
        if (broken)
            wall.HitDamage(wall.forceToEndure * 2, true);
        else
            wall.transform.position += new Vector3(0, -1, 0);
        Assert.True(RunUntil(() => Ended("failure"), 20));
        Assert.False(Ended("success"));
        Assert.Equal(3, WeakPoints(hud).Length);

        validate.ConfirmAndBackToBuild();
        Assert.True(RunUntil(() => InScene("Build", GameView.Build)));
        Assert.Equal(500, Gold);
    }

    // ---- Rooms in Main: inspect, upgrade, train ----

    UIRoomInspectWindow inspect;
    UITrainWindow train;

    static BuildingPiece Room(BuildingPiece.BuildingType type)
    {
        return ConstructionSingleton.GetSingleton().GetComponentsInChildren<BuildingPiece>().Single(b => b.type == type);
    }

    static int Mana { get { return ResourceManager.GetSingleton().GetAmount(ResourceManager.ResourceType.MANA); } }

    /// <summary>A returning player past the tutorial whose saved castle also holds a built nest, in Main.</summary>
    void StartWithNest(string name)
    {
        StartAndRegister(name);
        SaveGameStateManager.ConstructionData castle = StaticGameUtility.castleData;
        castle.buildings.Add(new BuildingModel { id = "room-nest", posX = -12, posY = -2, buildingType = BuildingPiece.BuildingType.NEST, isBuilt = true });
        var xml = new System.IO.MemoryStream();
        new System.Xml.Serialization.XmlSerializer(typeof(SaveGameStateManager.ConstructionData)).Serialize(xml, castle);
        NetworkManager.GetSingleton().DoSaveCastle(System.Text.Encoding.UTF8.GetString(xml.ToArray()));
        NetworkManager.GetSingleton().SaveTutorialProgress(TutorialManager.TutorialState.Done);
        Host.RunFor(0.5f);
        LogIn();
    }

    void LogIn()
    {
        Helper.debugJumpedTime = 0;
        Restart();
        Application.LoadLevel(Scenes.First);
        Assert.True(RunUntil(CastleShown));
    }

    static UIQueueUnit QueueUnit(GameObject parent, string name)
    {
        UIQueueUnit unit = Part<UIQueueUnit>(parent, name);
        unit.unitName = Part<Text>(unit.gameObject, "Name");
        unit.countLabel = Part<Text>(unit.gameObject, "Count");
        return unit;
    }

    // The inspect and train windows of the Main view, as the UI scene holds them.
    void AddRoomWindows()
    {
        GameObject view = Scenes.View(UIRoot, GameView.Main);
        GameObject window = new GameObject("Inspect");
        window.SetActive(false);
        window.transform.SetParent(view.transform, false);
        window.AddComponent<Animator>();
        inspect = window.AddComponent<UIRoomInspectWindow>();
        inspect.roomName = Part<Text>(window, "Name");
        inspect.roomDescription = Part<Text>(window, "Description");
        inspect.roomLevel = Part<Text>(window, "Level");
        inspect.upgradeButton = Part<Button>(window, "Upgrade");
        inspect.trainButton = Part<Button>(window, "Train");
        inspect.sprite = Part<Image>(window, "Sprite");
        inspect.upgradeRoot = new GameObject("Upgrade root");
        inspect.upgradeRoot.transform.SetParent(window.transform, false);
        inspect.upgradeTime = Part<Text>(inspect.upgradeRoot, "Time");
        inspect.upgradeCost = Part<Text>(inspect.upgradeRoot, "Cost");
        inspect.goldIcon = Part<Image>(inspect.upgradeRoot, "Gold");
        inspect.manaIcon = Part<Image>(inspect.upgradeRoot, "Mana");
        inspect.housingRoot = new GameObject("Housing");
        inspect.housingRoot.transform.SetParent(window.transform, false);
        inspect.housingUnits = new[] { QueueUnit(inspect.housingRoot, "Housed 1"), QueueUnit(inspect.housingRoot, "Housed 2") }.ToList();
        inspect.housingCapacity = Part<Text>(inspect.housingRoot, "Capacity");
        inspect.problemLabel = Part<Text>(window, "Problem");
        window.SetActive(true);

        window = new GameObject("Train");
        window.SetActive(false);
        window.transform.SetParent(view.transform, false);
        window.AddComponent<Animator>();
        train = window.AddComponent<UITrainWindow>();
        train.roomName = Part<Text>(window, "Name");
        train.queueCapacityLabel = Part<Text>(window, "Capacity");
        train.units = Enumerable.Range(0, 3).Select(i => {
            UITrainUnit unit = Part<UITrainUnit>(window, "Unit " + i);
            unit.unitName = Part<Text>(unit.gameObject, "Name");
            unit.cost = Part<Text>(unit.gameObject, "Cost");
            unit.time = Part<Text>(unit.gameObject, "Time");
            unit.description = Part<Text>(unit.gameObject, "Description");
            unit.trainButton = Part<Button>(unit.gameObject, "Train");
            return unit;
        }).ToList();
        train.queue = Enumerable.Range(0, 2).Select(i => QueueUnit(window, "Queued " + i)).ToList();
        window.SetActive(true);
        Host.Frame();
    }

    void OpenTrainWindow(BuildingPiece room)
    {
        CastleTests.Tap(room.gameObject);
        inspect.Train();
    }

    static bool Showing(Component window) { return window.GetComponent<Animator>().GetBool("showing"); }

    [Fact]
    public void TappedRoomIsInspectedUpgradedOverTimeAndSaved()
    {
        StartWithNest("Ulla");
        AddRoomWindows();
        BuildingPiece nest = Room(BuildingPiece.BuildingType.NEST);
        Assert.False(Showing(inspect));
        CastleTests.Tap(nest.gameObject);
        Assert.True(Showing(inspect));
        Assert.True(inspect.upgradeButton.interactable);
        Assert.Equal("400", inspect.upgradeCost.text);
        Assert.True(inspect.goldIcon.enabled);

        inspect.Upgrade();
        Host.Frame();
        Assert.False(Showing(inspect));
        Assert.True(nest.isUpgrading);
        Assert.Equal(200, Gold);
        Assert.Equal(0, Builder.GetCurrentBuilderCount());

        Helper.debugJumpedTime += 8;
        Host.RunFor(0.5f);
        Assert.Equal(1, nest.buildingLevel);
        Helper.debugJumpedTime += 3;
        Assert.True(RunUntil(() => nest.buildingLevel == 2, 5));
        Assert.False(nest.isUpgrading);
        Assert.Equal(12, nest.GetComponent<TroopHousing>().capacity);
        Assert.Equal(12, nest.GetComponent<TroopTrainer>().capacity);
        Assert.Equal(1, Builder.GetCurrentBuilderCount());
        Host.RunFor(3);

        LogIn();
        Assert.Equal(2, Room(BuildingPiece.BuildingType.NEST).buildingLevel);
        Assert.Equal(200, Gold);
    }

    [Fact]
    public void UpgradeIsOfferedOnlyBelowTheLimitWithNoUpgradeOrTrainingAndNeedsAFreeBuilder()
    {
        StartWithNest("Uwe");
        AddRoomWindows();
        CastleTests.Tap(Room(BuildingPiece.BuildingType.FIRE_DEF).gameObject);   // at its level limit
        Assert.True(Showing(inspect));
        Assert.False(inspect.upgradeButton.interactable);
        Assert.False(inspect.upgradeRoot.activeSelf);

        BuildingPiece nest = Room(BuildingPiece.BuildingType.NEST);
        OpenTrainWindow(nest);
        train.units[0].Train();
        Host.Frame();
        CastleTests.Tap(nest.gameObject);
        Assert.False(inspect.upgradeButton.interactable);
        OpenTrainWindow(nest);
        train.queue[0].DeQueue();
        CastleTests.Tap(nest.gameObject);
        Assert.True(inspect.upgradeButton.interactable);
        inspect.Upgrade();
        Host.Frame();
        CastleTests.Tap(nest.gameObject);
        Assert.True(nest.isUpgrading);
        Assert.False(inspect.upgradeButton.interactable);
        Assert.False(inspect.trainButton.interactable);

        int mana = Mana;
        BuildingPiece generator = Room(BuildingPiece.BuildingType.GOLD_GENERATOR);
        generator.Upgrade();   // the only builder is busy
        Host.Frame();
        Assert.False(generator.isUpgrading);
        Assert.Equal(mana, Mana);
    }

    [Fact]
    public void TrainWindowListsAllowedUnitsQueuesForManaHousesOverTimeAndDequeues()
    {
        StartWithNest("Tove");
        AddRoomWindows();
        CastleTests.Tap(Room(BuildingPiece.BuildingType.NEST).gameObject);
        Assert.True(inspect.trainButton.gameObject.activeSelf && inspect.trainButton.interactable);
        inspect.Train();   // as OpenTrainWindow
        Assert.True(Showing(train));
        Assert.False(Showing(inspect));
        Assert.Equal(new[] { true, true, false }, train.units.Select(u => u.gameObject.activeSelf));
        Assert.Equal(new[] { "20", "200" }, train.units.Take(2).Select(u => u.cost.text));
        Assert.Equal(GameViewBehaviour.GetLocalizedText("unit.whelp.name"), train.units[0].unitName.text);

        train.units[0].Train();
        train.units[0].Train();
        Host.Frame();
        Assert.Equal(360, Mana);
        Assert.True(train.queue[0].gameObject.activeSelf);
        Assert.Equal("2", train.queue[0].countLabel.text);
        Assert.Equal("2/6", train.queueCapacityLabel.text);
        train.queue[0].DeQueue();
        Assert.Equal("1", train.queue[0].countLabel.text);
        Assert.Equal("1/6", train.queueCapacityLabel.text);

        TroopHousing housing = Room(BuildingPiece.BuildingType.NEST).GetComponent<TroopHousing>();
        Host.RunFor(0.5f);
        Assert.Empty(housing.housedTroops);
        Helper.debugJumpedTime += 4;
        Assert.True(RunUntil(() => housing.housedTroops.Count == 1, 5));
        Assert.Empty(Room(BuildingPiece.BuildingType.NEST).GetComponent<TroopTrainer>().trainingQueue);
        Host.RunFor(2.5f);

        LogIn();
        Assert.Equal(new[] { AerialLauncher.AmmoType.WHELP }, Room(BuildingPiece.BuildingType.NEST).GetComponent<TroopHousing>().housedTroops);
    }

    [Fact]
    public void TrainingStaysWithinCapacityAndWaitsWhileHousingIsFull()
    {
        StartWithNest("Ture");
        AddRoomWindows();
        BuildingPiece nest = Room(BuildingPiece.BuildingType.NEST);
        TroopTrainer trainer = nest.GetComponent<TroopTrainer>();
        OpenTrainWindow(nest);
        train.units[1].Train();
        train.units[0].Train();
        train.units[0].Train();   // over the trainer's capacity of 6
        Host.Frame();
        Assert.Equal(new[] { AerialLauncher.AmmoType.DRAGON, AerialLauncher.AmmoType.WHELP }, trainer.trainingQueue);

        Helper.debugJumpedTime += 15;
        Assert.True(RunUntil(() => trainer.trainingQueue.Count == 0, 5));
        Assert.Equal(6, nest.GetComponent<TroopHousing>().GetHousedCount());
        train.units[0].Train();
        Helper.debugJumpedTime += 4;
        Host.RunFor(1);
        Assert.Equal(new[] { AerialLauncher.AmmoType.WHELP }, trainer.trainingQueue);
        Assert.Equal(6, nest.GetComponent<TroopHousing>().GetHousedCount());
        CastleTests.Tap(nest.gameObject);
        Assert.Equal(GameViewBehaviour.GetLocalizedText("main.inspect.cannot_build_more_troops"), inspect.problemLabel.text);
        Assert.Equal("6/6", inspect.housingCapacity.text);
    }

    [Fact]
    public void QueuedTrainingGoesOnAfterARestart()
    {
        StartWithNest("Tina");
        AddRoomWindows();
        OpenTrainWindow(Room(BuildingPiece.BuildingType.NEST));
        train.units[0].Train();
        Host.RunFor(2.5f);

        LogIn();
        BuildingPiece nest = Room(BuildingPiece.BuildingType.NEST);
        Assert.Equal(new[] { AerialLauncher.AmmoType.WHELP }, nest.GetComponent<TroopTrainer>().trainingQueue);
        Helper.debugJumpedTime += 4;
        Assert.True(RunUntil(() => nest.GetComponent<TroopHousing>().housedTroops.Count == 1, 5));
    }

    // ---- Crystals ----

    UIPromptyCrystalUse prompt;

    void AddCrystalPrompt()
    {
        var go = new GameObject("Crystal prompt", typeof(Animator), typeof(UIPromptyCrystalUse));
        go.transform.SetParent(UIRoot.transform, false);
        prompt = go.GetComponent<UIPromptyCrystalUse>();
        prompt.coinObject = new GameObject("Coin");
        prompt.manaObject = new GameObject("Mana");
        prompt.coinCount = Part<Text>(go, "Coins");
        prompt.manaCount = Part<Text>(go, "Mana count");
        prompt.crystalCountText = Part<Text>(go, "Crystals");
    }

    static int Crystals { get { return ResourceManager.GetSingleton().GetAmount(ResourceManager.ResourceType.CRYSTAL); } }

    [Fact]
    public void CrystalBunchesAppearOverTimeUpToFiveAndPickingOneAddsAndSavesIt()
    {
        StartWithNest("Kim");
        HudController hud = AddHud();
        var go = new GameObject("Crystal lottery");
        go.SetActive(false);
        CrystalLottery lottery = go.AddComponent<CrystalLottery>();
        lottery.crystalPrefab = Host.Prefab("Crystals", typeof(BoxCollider2D), typeof(CrystalBunch));
        go.SetActive(true);
        Host.Frame();
        Assert.Single(UnityEngine.Object.FindObjectsOfType<CrystalBunch>());
        Host.RunFor(1);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<CrystalBunch>());
        for (int i = 0; i < 5; i++)
        {
            Helper.debugJumpedTime += 6 * 3600 + 1;
            Host.Frame();
        }
        Assert.Equal(5, UnityEngine.Object.FindObjectsOfType<CrystalBunch>().Length);

        int crystals = Crystals;
        CastleTests.Tap(UnityEngine.Object.FindObjectsOfType<CrystalBunch>().First().gameObject);
        Assert.Equal(4, UnityEngine.Object.FindObjectsOfType<CrystalBunch>().Length);
        int picked = Crystals - crystals;
        Assert.InRange(picked, 1, 4);
        Assert.Equal("+" + picked, hud.GetComponentInChildren<UICrystalHud>().amountLabel.text);
        Host.RunFor(2.5f);

        LogIn();
        Assert.Equal(crystals + picked, Crystals);
    }

    [Fact]
    public void ShortGoldIsCoveredByCrystalsAtTheGameRateOrCancelled()
    {
        StartWithNest("Cleo");
        AddRoomWindows();
        AddCrystalPrompt();
        BuildingPiece throne = Room(BuildingPiece.BuildingType.THRONE_ROOM);
        CastleTests.Tap(throne.gameObject);
        inspect.Upgrade();   // 1000 gold with 600
        Host.Frame();
        Assert.True(Showing(prompt));
        Assert.Equal("400", prompt.coinCount.text);
        Assert.Equal("40", prompt.crystalCountText.text);
        prompt.OnHideCrystalPrompt();
        Assert.False(Showing(prompt));
        Assert.False(throne.isUpgrading);
        Assert.Equal(600, Gold);
        Assert.Equal(100, Crystals);

        throne.Upgrade();
        Host.Frame();
        prompt.SpendCrystals();
        Assert.True(throne.isUpgrading);
        Assert.Equal(0, Gold);
        Assert.Equal(60, Crystals);
    }

    [Fact]
    public void TooFewCrystalsAsksToBuyWhichAnswersUnpaid()
    {
        StartWithNest("Bea");
        AddCrystalPrompt();
        ResourceManager.GetSingleton().AddToResource(ResourceManager.ResourceType.CRYSTAL, -95);
        TroopTrainer trainer = Room(BuildingPiece.BuildingType.NEST).GetComponent<TroopTrainer>();
        ResourceManager.GetSingleton().AddToResource(ResourceManager.ResourceType.MANA, -300);
        trainer.Train(AerialLauncher.AmmoType.DRAGON);   // 200 mana with 100: 10 crystals with 5
        Host.Frame();
        Assert.True(prompt.manaObject.activeSelf && !prompt.coinObject.activeSelf);
        Assert.Equal("100", prompt.manaCount.text);
        prompt.SpendCrystals();
        Host.RunFor(1);
        Assert.Empty(trainer.trainingQueue);
        Assert.Equal(5, Crystals);
        Assert.Equal(100, Mana);

        bool? paid = null;
        ResourceManager.GetSingleton().BuyCrystals(x => paid = x);
        Assert.False(paid);
        ResourceManager.GetSingleton().BuyCrystals(x => paid = x);
        Assert.False(paid);
        Assert.Equal(5, Crystals);
    }
}
