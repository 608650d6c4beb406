// Validate and confirm, inspect and upgrade a room, train troops and crystals,
// each from its start through the game's own code, on the scenes and views of the program's scene table.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

using GameView = GameViewController.GameView;

/// <summary>
/// Each test starts from the fresh world GameWorld sets up and drives the game only through its own
/// scenes, taps and clicks; time-based progress is forced by adding seconds to
/// Helper.debugJumpedTime rather than waiting them out.
/// </summary>
public class RoomsTests : GameWorld
{
    /// <summary>
    /// True only when the view and the loaded scene both match and the castle has been rebuilt
    /// under ConstructionSingleton with at least one room, so waiting on it also waits for the
    /// castle to appear in the new scene.
    /// </summary>
    static bool InScene(string scene, GameView view)
    {
        return View == view && Application.loadedLevelName == scene && ConstructionSingleton.GetSingleton() != null
            && ConstructionSingleton.GetSingleton().GetComponentsInChildren<BuildingPiece>().Length > 0;
    }

    static UIWeakPointHud[] WeakPoints()
    {
        // Inactive hud objects under the HUD are left out, so the count is only the weak points
        // actually shown.
        return Find<HudController>().GetComponentsInChildren<UIWeakPointHud>().Where(w => w.gameObject.activeSelf).ToArray();
    }

    /// <summary>
    /// Reads the UIValidate animator's bool of that name; the tests pass "success" and "failure" to
    /// tell how validation ended.
    /// </summary>
    internal static bool Ended(string trigger) { return Find<UIValidate>().GetComponent<Animator>().GetBool(trigger); }

    /// <summary>A player past the tutorial goes from Main to Build, spends 100 gold in the sketch and asks for validation.</summary>
    void StartValidating(string name)
    {
        StartPastTutorial(name);
        Click(UI, "Build button");
        Assert.True(RunUntil(() => InScene("Build", GameView.Build)));
        // Gold is taken straight from the resources instead of placing pieces; the confirm test
        // later expects these 100 to stay spent.
        ResourceManager.GetSingleton().AddToResource(ResourceManager.ResourceType.GOLD, -100);   // spent in the sketch
        Click(UI, "Validate button");
        Assert.True(RunUntil(() => InScene("Validate", GameView.Validate)));
        // Waits until the progress bar starts filling, so validation is under way before the
        // caller waits for its outcome.
        Assert.True(RunUntil(() => Find<UIValidate>().progressSlider.fillAmount > 0, 10));
    }


    [Fact]
    public void ValidatedCastleIsConfirmedAppliedSavedAndBackInMain()
    {
        StartValidating("Vera");
        Assert.True(RunUntil(() => Ended("success"), 20));   // the shipped castle stands
        Assert.False(Ended("failure"));
        // The castle the game starts a new player with yields three shown weak points.
        Assert.Equal(3, WeakPoints().Length);
        Assert.True(UnityEngine.Object.FindObjectsOfType<ConstructionPiece>().Max(p => p.GetStressLevel()) > 0);   // its joints bear the castle's weight
        Assert.All(WeakPoints(), w => Assert.Equal(GameViewBehaviour.GetLocalizedText("validate.weak_point.supporting"), w.label.text));

        Click(Find<UIValidate>(), "Confirm");
        Assert.True(RunUntil(() => InScene("Main", GameView.Main)));
        Assert.Equal(500, Gold);
        Host.RunFor(1);

        // A new start reloads from the server, so gold still being 500 shows the confirmed spend
        // was saved.
        Restart();
        Application.LoadLevel(Scenes.First);
        Assert.True(RunUntil(CastleShown));
        Assert.Equal(500, Gold);
    }

    // ---- Rooms in Main: inspect, upgrade, train ----

    internal static BuildingPiece Room(BuildingPiece.BuildingType type)
    {
        // Searches only the castle under ConstructionSingleton; Single throws if there is no room
        // of that type or more than one.
        return ConstructionSingleton.GetSingleton().GetComponentsInChildren<BuildingPiece>().Single(b => b.type == type);
    }

    static int Mana { get { return ResourceManager.GetSingleton().GetAmount(ResourceManager.ResourceType.MANA); } }

    /// <summary>A returning player past the tutorial whose saved castle also holds a built nest, in Main.</summary>
    void StartWithNest(string name)
    {
        StartAndRegister(name);
        SaveGameStateManager.ConstructionData castle = StaticGameUtility.castleData;
        // The nest is appended to the castle already saved for the new player and the castle is
        // saved again, then the tutorial is marked done so the next start goes straight to Main.
        castle.buildings.Add(new BuildingModel { id = "room-nest", posX = -12, posY = -2, buildingType = BuildingPiece.BuildingType.NEST, isBuilt = true });
        NetworkManager.GetSingleton().DoSaveCastle(Xml(castle));
        NetworkManager.GetSingleton().SaveTutorialProgress(TutorialManager.TutorialState.Done);
        Host.RunFor(0.5f);
        LogIn();
    }

    void LogIn()
    {
        // The seconds a test pushed the clock forward are cleared, so the new session starts
        // without them.
        Helper.debugJumpedTime = 0;
        Restart();
        Application.LoadLevel(Scenes.First);
        Assert.True(RunUntil(CastleShown));
    }

    static UIRoomInspectWindow Inspect { get { return Find<UIRoomInspectWindow>(); } }
    static UITrainWindow Train { get { return Find<UITrainWindow>(); } }

    static void OpenTrainWindow(BuildingPiece room)
    {
        // Tapping the room opens the inspect window, whose Train button then opens the training
        // window for that room.
        Tap(room.gameObject);
        Click(Inspect, "Train");
    }

    [Fact]
    public void TappedRoomIsInspectedUpgradedOverTimeAndSaved()
    {
        StartWithNest("Ulla");
        UIRoomInspectWindow inspect = Inspect;
        UITrainWindow train = Train;
        BuildingPiece nest = Room(BuildingPiece.BuildingType.NEST);
        Assert.False(Showing(inspect));
        Tap(nest.gameObject);
        Assert.True(Showing(inspect));
        Assert.True(inspect.upgradeButton.interactable);
        // The nest's upgrade costs 400, shown with the gold icon.
        Assert.Equal("400", inspect.upgradeCost.text);
        Assert.True(inspect.goldIcon.enabled);

        Click(inspect, "Upgrade");
        Host.Frame();
        Assert.False(Showing(inspect));
        Assert.True(nest.isUpgrading);
        // Gold falls by the 400 cost and leaves 200.
        Assert.Equal(200, Gold);
        // No builder is left free while the upgrade runs.
        Assert.Equal(0, Builder.GetCurrentBuilderCount());

        // Eight jumped seconds leave the nest at level 1; three more bring it to level 2 within
        // the next 5 s of frames.
        Helper.debugJumpedTime += 8;
        Host.RunFor(0.5f);
        Assert.Equal(1, nest.buildingLevel);
        Helper.debugJumpedTime += 3;
        Assert.True(RunUntil(() => nest.buildingLevel == 2, 5));
        Assert.False(nest.isUpgrading);
        // At level 2 housing and trainer capacity are both 12, against the 6 the training tests
        // see at level 1.
        Assert.Equal(12, nest.GetComponent<TroopHousing>().capacity);
        Assert.Equal(12, nest.GetComponent<TroopTrainer>().capacity);
        Assert.Equal(1, Builder.GetCurrentBuilderCount());
        // Three seconds let the saved level reach the server before LogIn.
        Host.RunFor(3);

        LogIn();
        Assert.Equal(2, Room(BuildingPiece.BuildingType.NEST).buildingLevel);
        Assert.Equal(200, Gold);
    }

    [Fact]
    public void UpgradeIsOfferedOnlyBelowTheLimitWithNoUpgradeOrTrainingAndNeedsAFreeBuilder()
    {
        StartWithNest("Uwe");
        UIRoomInspectWindow inspect = Inspect;
        UITrainWindow train = Train;
        // The fire tower is already at its level limit, so the upgrade button is off and its cost
        // row hidden.
        Tap(Room(BuildingPiece.BuildingType.FIRE_DEF).gameObject);   // at its level limit
        Assert.True(Showing(inspect));
        Assert.False(inspect.upgradeButton.interactable);
        Assert.False(inspect.upgradeRoot.activeSelf);

        BuildingPiece nest = Room(BuildingPiece.BuildingType.NEST);
        OpenTrainWindow(nest);
        // A queued training blocks upgrading; dequeuing it turns the button back on.
        Click(train.units[0], "Train");
        Host.Frame();
        Tap(nest.gameObject);
        Assert.False(inspect.upgradeButton.interactable);
        OpenTrainWindow(nest);
        Click(train.queue[0], "Dequeue");
        Tap(nest.gameObject);
        Assert.True(inspect.upgradeButton.interactable);
        Click(inspect, "Upgrade");
        Host.Frame();
        Tap(nest.gameObject);
        Assert.True(nest.isUpgrading);
        Assert.False(inspect.upgradeButton.interactable);
        // While the nest upgrades, training is refused too.
        Assert.False(inspect.trainButton.interactable);

        int mana = Mana;
        BuildingPiece generator = Room(BuildingPiece.BuildingType.GOLD_GENERATOR);
        Tap(generator.gameObject);
        // With the single builder busy, the click starts no upgrade and mana stays as it was, so
        // nothing is charged.
        Click(inspect, "Upgrade");   // the only builder is busy
        Host.Frame();
        Assert.False(generator.isUpgrading);
        Assert.Equal(mana, Mana);
    }

    [Fact]
    public void TrainWindowListsAllowedUnitsQueuesForManaHousesOverTimeAndDequeues()
    {
        StartWithNest("Tove");
        UIRoomInspectWindow inspect = Inspect;
        UITrainWindow train = Train;
        Tap(Room(BuildingPiece.BuildingType.NEST).gameObject);
        Assert.True(inspect.trainButton.gameObject.activeSelf && inspect.trainButton.interactable);
        Click(inspect, "Train");
        Assert.True(Showing(train));
        Assert.False(Showing(inspect));
        // Only the first two unit slots are shown for the nest; they cost 20 and 200 mana.
        Assert.Equal(new[] { true, true, false }, train.units.Select(u => u.gameObject.activeSelf));
        Assert.Equal(new[] { "20", "200" }, train.units.Take(2).Select(u => u.cost.text));
        Assert.Equal(GameViewBehaviour.GetLocalizedText("unit.whelp.name"), train.units[0].unitName.text);

        Click(train.units[0], "Train");
        Click(train.units[0], "Train");
        Host.Frame();
        // Two whelps at 20 each bring mana to 360, so the player had 400.
        Assert.Equal(360, Mana);
        Assert.True(train.queue[0].gameObject.activeSelf);
        Assert.Equal("2", train.queue[0].countLabel.text);
        // Each whelp takes one of the trainer's 6 queue places.
        Assert.Equal("2/6", train.queueCapacityLabel.text);
        Click(train.queue[0], "Dequeue");
        Assert.Equal("1", train.queue[0].countLabel.text);
        Assert.Equal("1/6", train.queueCapacityLabel.text);

        TroopHousing housing = Room(BuildingPiece.BuildingType.NEST).GetComponent<TroopHousing>();
        // Half a second of frames houses nothing; the 4-second jump finishes the whelp and empties
        // the queue.
        Host.RunFor(0.5f);
        Assert.Empty(housing.housedTroops);
        Helper.debugJumpedTime += 4;
        Assert.True(RunUntil(() => housing.housedTroops.Count == 1, 5));
        Assert.Empty(Room(BuildingPiece.BuildingType.NEST).GetComponent<TroopTrainer>().trainingQueue);
        // Time for the housed whelp to be saved before LogIn.
        Host.RunFor(2.5f);

        LogIn();
        Assert.Equal(new[] { AerialLauncher.AmmoType.WHELP }, Room(BuildingPiece.BuildingType.NEST).GetComponent<TroopHousing>().housedTroops);
    }

    [Fact]
    public void TrainingStaysWithinCapacityAndWaitsWhileHousingIsFull()
    {
        StartWithNest("Ture");
        UIRoomInspectWindow inspect = Inspect;
        UITrainWindow train = Train;
        BuildingPiece nest = Room(BuildingPiece.BuildingType.NEST);
        TroopTrainer trainer = nest.GetComponent<TroopTrainer>();
        OpenTrainWindow(nest);
        Click(train.units[1], "Train");
        Click(train.units[0], "Train");
        // A dragon and one whelp fill the trainer's 6 places, so the second whelp is refused and
        // only two entries stay queued.
        Click(train.units[0], "Train");   // over the trainer's capacity of 6
        Host.Frame();
        Assert.Equal(new[] { AerialLauncher.AmmoType.DRAGON, AerialLauncher.AmmoType.WHELP }, trainer.trainingQueue);

        // Fifteen jumped seconds train both, filling the housing's 6 places.
        Helper.debugJumpedTime += 15;
        Assert.True(RunUntil(() => trainer.trainingQueue.Count == 0, 5));
        Assert.Equal(6, nest.GetComponent<TroopHousing>().GetHousedCount());
        Click(train.units[0], "Train");
        Helper.debugJumpedTime += 4;
        Host.RunFor(1);
        // The new whelp stays queued even after 4 more jumped seconds, because housing is full.
        Assert.Equal(new[] { AerialLauncher.AmmoType.WHELP }, trainer.trainingQueue);
        Assert.Equal(6, nest.GetComponent<TroopHousing>().GetHousedCount());
        Tap(nest.gameObject);
        Assert.Equal(GameViewBehaviour.GetLocalizedText("main.inspect.cannot_build_more_troops"), inspect.problemLabel.text);
        // The inspect window explains the wait and shows housing at 6/6.
        Assert.Equal("6/6", inspect.housingCapacity.text);

        OpenTrainWindow(nest);
        Click(train.queue[0], "Dequeue");   // the waiting whelp leaves, and nothing waits for housing
        Host.Frame();
        Tap(nest.gameObject);
        Assert.Equal("", inspect.problemLabel.text);
    }

    [Fact]
    public void TheTrainingTakenOutOfTheQueueGivesNoTimeToTheNext()
    {
        StartWithNest("Tilda");
        UITrainWindow train = Train;
        BuildingPiece nest = Room(BuildingPiece.BuildingType.NEST);
        TroopHousing housing = nest.GetComponent<TroopHousing>();
        OpenTrainWindow(nest);
        Click(train.units[0], "Train");
        // One second in, the first whelp's training has started before it is taken out.
        Host.RunFor(1);   // its training has begun
        Click(train.queue[0], "Dequeue");
        // Ten seconds jumped with an empty queue are not credited to the whelp queued afterwards:
        // one second later it is still unhoused and needs its own 4 jumped seconds.
        Helper.debugJumpedTime += 10;
        Host.RunFor(0.5f);
        Click(train.units[0], "Train");
        Host.RunFor(1);
        Assert.Empty(housing.housedTroops);
        Helper.debugJumpedTime += 4;
        Assert.True(RunUntil(() => housing.housedTroops.Count == 1, 5));
    }

    [Fact]
    public void QueuedTrainingGoesOnAfterARestart()
    {
        StartWithNest("Tina");
        UIRoomInspectWindow inspect = Inspect;
        UITrainWindow train = Train;
        OpenTrainWindow(Room(BuildingPiece.BuildingType.NEST));
        Click(train.units[0], "Train");
        // Time for the queued training to be saved before LogIn, which must then resume it.
        Host.RunFor(2.5f);

        LogIn();
        BuildingPiece nest = Room(BuildingPiece.BuildingType.NEST);
        Assert.Equal(new[] { AerialLauncher.AmmoType.WHELP }, nest.GetComponent<TroopTrainer>().trainingQueue);
        Helper.debugJumpedTime += 4;
        Assert.True(RunUntil(() => nest.GetComponent<TroopHousing>().housedTroops.Count == 1, 5));
    }

    // ---- Crystals ----

    static int Crystals { get { return ResourceManager.GetSingleton().GetAmount(ResourceManager.ResourceType.CRYSTAL); } }

    [Fact]
    public void CrystalBunchesAppearOverTimeUpToFiveAndPickingOneAddsAndSavesIt()
    {
        StartWithNest("Kim");
        // The player starts with one bunch, and one second of play adds none.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<CrystalBunch>());
        Host.RunFor(1);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<CrystalBunch>());
        for (int i = 0; i < 5; i++)
        {
            // Each jump of six hours and a second adds a bunch; five jumps from one bunch would
            // make six, but the count stops at five.
            Helper.debugJumpedTime += 6 * 3600 + 1;
            Host.Frame();
        }
        Assert.Equal(5, UnityEngine.Object.FindObjectsOfType<CrystalBunch>().Length);

        int crystals = Crystals;
        Tap(UnityEngine.Object.FindObjectsOfType<CrystalBunch>().First().gameObject);
        Assert.Equal(4, UnityEngine.Object.FindObjectsOfType<CrystalBunch>().Length);
        int picked = Crystals - crystals;
        // A bunch adds between 1 and 4 crystals, and the crystal HUD shows that gain as "+n".
        Assert.InRange(picked, 1, 4);
        Assert.Equal("+" + picked, Find<HudController>().GetComponentInChildren<UICrystalHud>().amountLabel.text);
        Host.RunFor(2.5f);

        LogIn();
        Assert.Equal(crystals + picked, Crystals);
    }

    [Fact]
    public void TooFewCrystalsAsksToBuyWhichAnswersUnpaid()
    {
        StartWithNest("Bea");
        UIPromptyCrystalUse prompt = Find<UIPromptyCrystalUse>();
        // Crystals drop by 95 to 5, which the last asserts confirm unchanged.
        ResourceManager.GetSingleton().AddToResource(ResourceManager.ResourceType.CRYSTAL, -95);
        BuildingPiece nest = Room(BuildingPiece.BuildingType.NEST);
        TroopTrainer trainer = nest.GetComponent<TroopTrainer>();
        // Mana drops by 300 to 100, so the 200-mana dragon is 100 short.
        ResourceManager.GetSingleton().AddToResource(ResourceManager.ResourceType.MANA, -300);
        OpenTrainWindow(nest);
        Click(Train.units[1], "Train");   // a dragon: 200 mana with 100, 10 crystals with 5
        Host.Frame();
        // The prompt shows the mana shortfall, not coins, and its count is the missing 100.
        Assert.True(prompt.manaObject.activeSelf && !prompt.coinObject.activeSelf);
        Assert.Equal("100", prompt.manaCount.text);
        Click(prompt, "Use");
        Host.RunFor(1);
        Assert.Empty(trainer.trainingQueue);
        Assert.Equal(5, Crystals);
        Assert.Equal(100, Mana);
    }
}
