// Jobs 11 and 12: attacking a PvE level and a random player, from the target choice to the results.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

using AmmoType = AerialLauncher.AmmoType;

public class AttackTests : GameWorld
{
    UISelectTarget selectTarget;
    UIAttack uiAttack;
    UIAttackResults results;

    public AttackTests()
    {
        AddAttackScenes();
    }

    // The scenes GUIViewController loads on the way to an attack, as the host would hold them.
    static void AddAttackScenes()
    {
        Host.AddScene("SelectTarget", () => Gui<GUIViewController>(GUIViewController.ViewMode.SELECT_TARGET));
        Host.AddScene("FindOpponent", () => Gui<GUIViewController>(GUIViewController.ViewMode.FIND_OPPONENT));
        Host.AddScene("Attack", BuildAttack);
    }

    static GameObject Gui<T>(GUIViewController.ViewMode mode) where T : GUIViewController
    {
        var gui = new GameObject("GUI", typeof(T));
        gui.GetComponent<T>().currentViewMode = mode;
        return gui;
    }

    static void BuildAttack()
    {
        Scenes.Castle(typeof(AttackGUIView), GUIViewController.ViewMode.ATTACK);

        new GameObject("Attack manager", typeof(AttackManager)).GetComponent<AttackManager>().battleLastsSeconds = 180;
        var inventory = new GameObject("Attack inventory", typeof(AttackInventory)).GetComponent<AttackInventory>();
        inventory.ammoConfigs = new List<AttackInventory.AmmoConfig> {
            new AttackInventory.AmmoConfig { type = AmmoType.WHELP, ammoPrefab = Whelp(), capacity = 10, useLauncher = false },
            new AttackInventory.AmmoConfig { type = AmmoType.AMMO_STONE, ammoPrefab = Stone(), capacity = 10, useLauncher = true } };
        Launcher("Launcher", AerialLauncher.ControlStyle.Flick);
        Launcher("Dropper", AerialLauncher.ControlStyle.Drop);
        new GameObject("Attack tutorial", typeof(AttackTutorial));
    }

    static AerialLauncher Launcher(string name, AerialLauncher.ControlStyle style)
    {
        var go = new GameObject(name, typeof(AerialLauncher));
        go.transform.position = new Vector3(-20, 20, 0);
        AerialLauncher launcher = go.GetComponent<AerialLauncher>();
        launcher.controlStyle = style;
        launcher.launchPosition = Scenes.Child(go, "Launch position").transform;
        launcher.dragTransform = Scenes.Child(go, "Drag").transform;
        launcher.cameraPanAnchor = Scenes.Child(go, "Camera anchor").transform;
        launcher.startSpeed = 1;
        launcher.minForce = 5;
        launcher.maxForce = 20;
        launcher.minimumAimingAngle = -10;
        launcher.maximumAimingAngle = 80;
        return launcher;
    }

    static GameObject Whelp()
    {
        GameObject whelp = Host.Prefab("Whelp", typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(FlyingSoldierController));
        FlyingSoldierController soldier = whelp.GetComponent<FlyingSoldierController>();
        soldier.type = SoldierBaseController.SoldierType.WHELP;
        soldier.targetTags = new List<Target.TargetTag> { Target.TargetTag.Troop, Target.TargetTag.Flying };
        GameObject model = Host.Prefab("Model", typeof(Animator));
        model.transform.SetParent(whelp.transform, false);
        soldier.modelAnimator = model.GetComponent<Animator>();
        soldier.modelTransform = model.transform;
        return whelp;
    }

    static GameObject Stone()
    {
        GameObject stone = Host.Prefab("Stone", typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(Projectile));
        stone.GetComponent<Projectile>().targetTags = new List<Target.TargetTag> { Target.TargetTag.Projectile };
        return stone;
    }

    // The UI views of the attack, added to the loaded UI scene.
    void AddAttackViews()
    {
        GameObject root = Scenes.register.transform.parent.gameObject;
        GameObject select = Scenes.View(root, GameViewController.GameView.SelectTarget, typeof(Animator), typeof(UISelectTarget));
        selectTarget = select.GetComponent<UISelectTarget>();
        Scenes.View(root, GameViewController.GameView.FindOpponent, typeof(UIFindOpponent));
        GameObject attack = Scenes.View(root, GameViewController.GameView.Attack, typeof(Animator), typeof(UIAttack));
        uiAttack = attack.GetComponent<UIAttack>();
        uiAttack.timeRemaining = Scenes.Child(attack, "Time", typeof(Text)).GetComponent<Text>();
        uiAttack.ammoButtons = new List<UIAmmoButton> { AmmoButton(attack) };
        uiAttack.troopButtons = new List<UIAmmoButton> { AmmoButton(attack) };
        GameObject result = Scenes.View(root, GameViewController.GameView.AttackResults, typeof(Animator), typeof(UIAttackResults));
        results = result.GetComponent<UIAttackResults>();
        results.resultLabel = Scenes.Child(result, "Result", typeof(Text)).GetComponent<Text>();
        results.descriptionLabel = Scenes.Child(result, "Description", typeof(Text)).GetComponent<Text>();
        results.coinCount = Scenes.Child(result, "Gold", typeof(Text)).GetComponent<Text>();
        results.manaCount = Scenes.Child(result, "Mana", typeof(Text)).GetComponent<Text>();
        results.victoryLootDialog = Scenes.Child(result, "Victory loot");
        results.lostLootDialog = Scenes.Child(result, "Lost loot");
    }

    static UIAmmoButton AmmoButton(GameObject view)
    {
        GameObject go = Scenes.Child(view, "Ammo button", typeof(Button), typeof(Animator), typeof(UIAmmoButton));
        UIAmmoButton button = go.GetComponent<UIAmmoButton>();
        button.label = Scenes.Child(go, "Label", typeof(Text)).GetComponent<Text>();
        button.count = Scenes.Child(go, "Count", typeof(Text)).GetComponent<Text>();
        return button;
    }

    // A built sleeping quarters in the Main castle houses the troops, saved as the trainer saves them.
    static void HouseTroops(params AmmoType[] troops)
    {
        ConstructionSingleton construction = ConstructionSingleton.GetSingleton();
        GameObject room = UnityEngine.Object.Instantiate(construction.sleepingQuartersTemplate);
        room.transform.parent = construction.transform;
        room.transform.position = new Vector3(20, 0, 0);
        BuildingPiece piece = room.GetComponent<BuildingPiece>();
        piece.id = "room-quarters";
        piece.isBuilt = true;
        piece.Init();
        Host.Frame();
        foreach (AmmoType troop in troops)
            TroopHousing.House(troop);
        Assert.Equal(troops.Length, room.GetComponent<TroopHousing>().housedTroops.Count);
        SaveGameStateManager.GetSingleton().OnCastleChanged(true);
        SaveGameStateManager.GetSingleton().OnEconomyChanged(true);
    }

    void StartAttack(string name, params AmmoType[] troops)
    {
        StartAndRegister(name);
        AddAttackViews();
        HouseTroops(troops);
        Assert.True(Scenes.register.RequestGameView(GameViewController.GameView.SelectTarget, GameViewController.GameViewChangeSource.UI));
        Assert.True(RunUntil(() => Application.loadedLevelName == "SelectTarget"));
    }

    static bool Attacking()
    {
        return View == GameViewController.GameView.Attack && Application.loadedLevelName == "Attack"
            && ConstructionSingleton.GetSingleton() != null && Rooms().Count > 0;
    }

    static List<ITargetHandler> Rooms()
    {
        return Target.GetTargetsWithAllTags(Target.Team.Defender, new List<Target.TargetTag> { Target.TargetTag.Room });
    }

    static AerialLauncher Launcher(string name) { return GameObject.Find(name).GetComponent<AerialLauncher>(); }

    // Every remaining room of the target takes a troop's blow of more than it endures.
    static void DestroyRooms(Func<BuildingPiece, bool> which)
    {
        foreach (ITargetHandler room in Rooms())
        {
            BuildingPiece piece = room.GetGameObject().GetComponent<BuildingPiece>();
            if (which(piece))
                room.ApplyDamage(piece.forceToEndure - piece.forceTaken + 1);
        }
        Host.Frame();
    }

    static PointerEventData Pointer(Vector3 world)
    {
        return new PointerEventData(null) { position = Camera.main.WorldToScreenPoint(world) };
    }

    [Fact]
    public void PveAttackDeploysATroopAndRetreatShowsTheResultsAndSavesTheSpentTroop()
    {
        StartAttack("Alice", AmmoType.WHELP, AmmoType.WHELP);
        selectTarget.SelectPVETarget("pve_tutorial");
        Assert.True(RunUntil(Attacking));
        Assert.Equal(2, AttackInventory.GetSingleton().GetCurrentCount(AmmoType.WHELP));

        UIAmmoButton whelps = uiAttack.troopButtons[0];
        Assert.Equal(AmmoType.WHELP, whelps.ammoType);
        Host.Frame();
        Assert.Equal("2", whelps.count.text);
        whelps.OnClick();
        Launcher("Dropper").Tap(Pointer(new Vector3(5, 2, 0)));
        FlyingSoldierController whelp = UnityEngine.Object.FindObjectOfType<FlyingSoldierController>();
        Assert.NotNull(whelp);
        Assert.Equal(5, whelp.transform.position.x, 2);
        Assert.Equal(2, whelp.transform.position.y, 2);
        Assert.Equal(1, AttackInventory.GetSingleton().GetCurrentCount(AmmoType.WHELP));

        uiAttack.Retreat();
        Assert.True(RunUntil(() => View == GameViewController.GameView.AttackResults));
        Assert.Equal(GameViewBehaviour.GetLocalizedText("attack_results.defeat"), results.resultLabel.text);
        Assert.True(results.lostLootDialog.activeSelf);
        Assert.Single(StaticGameUtility.economyData.troopHousings);
        Assert.Contains("WHELP", PlayerPrefs.GetString(SaveGameStateManager.troopFilename));

        results.RequestGameViewByName("Main");
        Assert.True(RunUntil(() => Application.loadedLevelName == "Main" && CastleShown(), 5));
        Assert.Single(UnityEngine.Object.FindObjectOfType<TroopHousing>().housedTroops);
    }

    [Fact]
    public void WithoutHousedTroopsNeitherTargetIsAttacked()
    {
        StartAndRegister("Alice");
        AddAttackViews();
        Assert.True(Scenes.register.RequestGameView(GameViewController.GameView.SelectTarget, GameViewController.GameViewChangeSource.UI));
        Assert.True(RunUntil(() => Application.loadedLevelName == "SelectTarget"));
        Animator animator = selectTarget.GetComponent<Animator>();
        selectTarget.SelectPVETarget("pve_tutorial");
        Assert.True(animator.GetBool("no_ammo"));
        animator.SetBool("no_ammo", false);
        selectTarget.SelectPVPTarget();
        Assert.True(animator.GetBool("no_ammo"));
        Host.RunFor(2);
        Assert.Equal(GameViewController.GameView.SelectTarget, View);
        Assert.Null(StaticGameUtility.targetCastle);
    }

    [Fact]
    public void LaunchedAmmoIsSpentWithTheDragVelocityAndTheAttackEndsFiveSecondsAfterForcesAreSpent()
    {
        StartAttack("Alice", AmmoType.AMMO_STONE);
        selectTarget.SelectPVETarget("pve_tutorial");
        Assert.True(RunUntil(Attacking));
        AerialLauncher launcher = Launcher("Launcher");
        Animator attackAnimator = uiAttack.GetComponent<Animator>();
        uiAttack.ammoButtons[0].OnClick();
        Vector3 start = new Vector3(640, 360, 0);
        launcher.BeginDrag(new PointerEventData(null) { position = start });
        launcher.Drag(new PointerEventData(null) { position = start + new Vector3(-40, -40, 0) });
        launcher.EndDrag(new PointerEventData(null) { position = start + new Vector3(-40, -40, 0) });
        Projectile stone = UnityEngine.Object.FindObjectOfType<Projectile>();
        Assert.NotNull(stone);
        Assert.Equal(launcher.launchPosition.position, stone.transform.position);
        Vector2 velocity = stone.GetComponent<Rigidbody2D>().velocity;
        Assert.Equal(6.25f, velocity.x, 3);
        Assert.Equal(6.25f, velocity.y, 3);
        Assert.Equal(0, AttackInventory.GetSingleton().GetCurrentCount(AmmoType.AMMO_STONE));
        Assert.False(attackAnimator.GetBool("no_ammo"));
        launcher.BeginDrag(new PointerEventData(null) { position = start });
        Assert.True(attackAnimator.GetBool("no_ammo"));

        stone.OnHit();
        Host.RunFor(3);
        Assert.Null(UnityEngine.Object.FindObjectOfType<Projectile>());
        Assert.Equal(GameViewController.GameView.Attack, View);
        Helper.debugJumpedTime += 6;
        Assert.True(RunUntil(() => View == GameViewController.GameView.AttackResults, 3));
        Assert.False(results.victoryLootDialog.activeSelf);
        Assert.Empty(StaticGameUtility.economyData.troopHousings);
    }

    [Fact]
    public void TheAttackEndsInDefeatWhenTimeRunsOut()
    {
        StartAttack("Alice", AmmoType.WHELP);
        selectTarget.SelectPVETarget("pve_tutorial");
        Assert.True(RunUntil(Attacking));
        Host.RunFor(1);
        Assert.Equal(GameViewController.GameView.Attack, View);
        Helper.debugJumpedTime += 181;
        Assert.True(RunUntil(() => View == GameViewController.GameView.AttackResults, 3));
        Assert.Equal(GameViewBehaviour.GetLocalizedText("attack_results.defeat"), results.resultLabel.text);
        Assert.Single(StaticGameUtility.economyData.troopHousings);
    }

    [Fact]
    public void StarsFollowTheRoomsDestroyedAndTheThroneRoomAndDestroyingAllIsAVictory()
    {
        StartAttack("Alice", AmmoType.WHELP);
        selectTarget.SelectPVETarget("pve_tutorial");
        Assert.True(RunUntil(Attacking));
        Animator stars = uiAttack.GetComponent<Animator>();
        DestroyRooms(room => room.type == BuildingPiece.BuildingType.GOLD_STORAGE);
        Host.Frame();
        Assert.False(stars.GetBool("bronze"));
        DestroyRooms(room => room.type == BuildingPiece.BuildingType.MANA_STORAGE);
        Host.Frame();
        Assert.True(stars.GetBool("bronze"));
        Assert.False(stars.GetBool("silver"));
        Assert.Equal(GameViewController.GameView.Attack, View);
        DestroyRooms(room => true);
        Assert.True(RunUntil(() => View == GameViewController.GameView.AttackResults, 3));
        Assert.True(results.GetComponent<Animator>().GetBool("gold"));
        Assert.Equal(GameViewBehaviour.GetLocalizedText("attack_results.victory"), results.resultLabel.text);
        Assert.True(results.victoryLootDialog.activeSelf);
    }

    [Fact]
    public void RetreatAfterTheThroneRoomFellIsAVictory()
    {
        StartAttack("Alice", AmmoType.WHELP);
        selectTarget.SelectPVETarget("pve_tutorial");
        Assert.True(RunUntil(Attacking));
        DestroyRooms(room => room.type == BuildingPiece.BuildingType.THRONE_ROOM);
        Host.Frame();
        Assert.True(uiAttack.GetComponent<Animator>().GetBool("bronze"));
        uiAttack.Retreat();
        Assert.True(RunUntil(() => View == GameViewController.GameView.AttackResults, 3));
        Assert.True(results.victoryLootDialog.activeSelf);
    }

    [Fact]
    public void PvpAttackOnAnotherPlayersCastleIsReportedToTheDefendersBattleLog()
    {
        StartAndRegister("Bob");
        Restart();
        AddAttackScenes();
        Application.persistentDataPath = System.IO.Path.Combine(dataFolder, "attacker");
        StartAttack("Alice", AmmoType.WHELP);
        int gold = StaticGameUtility.GetResource(ResourceManager.ResourceType.GOLD);
        selectTarget.SelectPVPTarget();
        Assert.True(RunUntil(Attacking));
        var target = Assert.IsType<StaticGameUtility.PlayerCastleToAttack>(StaticGameUtility.targetCastle);
        Assert.Equal("Bob", target.playerName);
        Assert.Equal(90, target.gold);
        DestroyRooms(room => true);
        Assert.True(RunUntil(() => View == GameViewController.GameView.AttackResults, 3));
        Assert.Equal("90", results.coinCount.text);
        Assert.Equal("60", results.manaCount.text);
        Assert.Equal(gold + 90, StaticGameUtility.GetResource(ResourceManager.ResourceType.GOLD));
        Host.RunFor(1);

        Restart();
        Application.LoadLevel(Scenes.First);
        Assert.True(RunUntil(CastleShown));
        StaticGameUtility.BattleLogLine line = Assert.Single(StaticGameUtility.battleLog);
        Assert.Equal("Alice", line.attackerName);
        Assert.Equal(gameConfig.GameConfigs.Outcome.LOSS, line.outcome);
        Assert.Equal(90, line.stolenGold);
        Assert.Equal(60, line.stolenMana);
        Assert.True(line.isNew);
        Assert.True(StaticGameUtility.newBattleLog);
    }

    [Fact]
    public void WithNoOtherCastleTheSearchGoesBackToMain()
    {
        StartAttack("Alice", AmmoType.WHELP);
        selectTarget.SelectPVPTarget();
        Assert.True(RunUntil(() => View == GameViewController.GameView.Main && Application.loadedLevelName == "Main" && CastleShown(), 10));
        Assert.Null(StaticGameUtility.targetCastle);
        Assert.Single(StaticGameUtility.economyData.troopHousings);
    }
}
