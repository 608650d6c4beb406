// Attacking a PvE level and a random player, from the target choice to the Results.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

using AmmoType = AerialLauncher.AmmoType;

/// <summary>
/// Each test starts a player past the tutorial with troops housed in a built sleeping quarters and
/// goes from Main to the target choice. It then picks the PvE level or a random player and drives
/// the attack with clicks, taps, drags and frames up to the Attack Results view. Along the way it
/// checks the HUD, the attack inventory, saves and analytics. Rooms and DestroyRooms act on the
/// defender's room targets directly, so star and victory rules are tested without aiming troops.
/// Timed endings are reached by adding seconds to Helper.debugJumpedTime.
/// </summary>
public class AttackTests : GameWorld
{
    /// <summary>
    /// Find is called on every access, so each read gives whichever instance exists at that moment.
    /// </summary>
    static UIAttack UIAttack { get { return Find<UIAttack>(); } }
    static UIAttackResults Results { get { return Find<UIAttackResults>(); } }

    // A built sleeping quarters in the Main castle houses the troops, saved as the trainer saves them.
    internal static void HouseTroops(params AmmoType[] troops)
    {
        ConstructionSingleton construction = ConstructionSingleton.GetSingleton();
        GameObject room = UnityEngine.Object.Instantiate(construction.sleepingQuartersTemplate);
        room.transform.parent = construction.transform;
        room.transform.position = new Vector3(20, 0, 0);
        BuildingPiece piece = room.GetComponent<BuildingPiece>();
        piece.id = "room-quarters";
        piece.isBuilt = true;
        // id and isBuilt are set before Init, and one frame passes after Init before any troop is
        // housed.
        piece.Init();
        Host.Frame();
        foreach (AmmoType troop in troops)
            TroopHousing.House(troop);
        // Checks that every troop went into this room; with no troops it expects an empty list.
        Assert.Equal(troops.Length, room.GetComponent<TroopHousing>().housedTroops.Count);
        // Both savers are told of the change with true. The PvE test later finds WHELP in the
        // troop save.
        SaveGameStateManager.GetSingleton().OnCastleChanged(true);
        SaveGameStateManager.GetSingleton().OnEconomyChanged(true);
    }

    /// <summary>A player past the tutorial with the troops housed goes from Main to the target choice.</summary>
    void StartAttack(string name, params AmmoType[] troops)
    {
        StartPastTutorial(name);
        HouseTroops(troops);
        Click(UI, "Attack button");
        // The RunUntil result is asserted so that a scene which never loads fails here rather than
        // in a later step.
        Assert.True(RunUntil(() => Application.loadedLevelName == "SelectTarget"));
    }

    /// <summary>
    /// True only when the view, the loaded scene, the construction and at least one defender room
    /// all exist. Tests wait on this before touching the HUD or the rooms.
    /// </summary>
    static bool Attacking()
    {
        return View == GameViewController.GameView.Attack && Application.loadedLevelName == "Attack"
            && ConstructionSingleton.GetSingleton() != null && Rooms().Count > 0;
    }

    static List<ITargetHandler> Rooms()
    {
        return Target.GetTargetsWithAllTags(Target.Team.Defender, new List<Target.TargetTag> { Target.TargetTag.Room });
    }

    /// <summary>
    /// Sum of forceTaken over every destroyable piece. The drag test reads it after a 1 s settle
    /// and then waits for a rise of more than 1.
    /// </summary>
    static float CastleDamage() { return UnityEngine.Object.FindObjectsOfType<DestroyablePiece>().Sum(p => p.forceTaken); }

    // Every remaining room of the target takes a troop's blow of more than it endures.
    static void DestroyRooms(Func<BuildingPiece, bool> which)
    {
        foreach (ITargetHandler room in Rooms())
        {
            BuildingPiece piece = room.GetGameObject().GetComponent<BuildingPiece>();
            if (which(piece))
                room.ApplyDamage(piece.forceToEndure - piece.forceTaken + 1);
        }
        // Callers that read stars afterwards run one more Host.Frame.
        Host.Frame();
    }

    [Fact]
    public void PveAttackDeploysATroopAndRetreatShowsTheResultsAndSavesTheSpentTroop()
    {
        StartAttack("Alice", AmmoType.WHELP, AmmoType.WHELP);
        Click(UI, "pve_tutorial");
        Assert.True(RunUntil(Attacking));
        // Both housed whelps are in the attack inventory once the attack scene is up.
        Assert.Equal(2, AttackInventory.GetSingleton().GetCurrentCount(AmmoType.WHELP));

        UIAmmoButton whelps = UIAttack.troopButtons[0];
        Assert.Equal(AmmoType.WHELP, whelps.ammoType);
        // A frame passes before the label is read, so the button has shown the inventory's 2.
        Host.Frame();
        Assert.Equal("2", whelps.count.text);
        Click(whelps.GetComponent<Button>());
        // Tapping the screen point of world (5, 2) with whelps selected spawns a whelp at that x
        // and y and spends one.
        TapAt(AttackSurface, Camera.main.WorldToScreenPoint(new Vector3(5, 2, 0)));
        FlyingSoldierController whelp = UnityEngine.Object.FindObjectOfType<FlyingSoldierController>();
        Assert.NotNull(whelp);
        Assert.Equal(5, whelp.transform.position.x, 2);
        Assert.Equal(2, whelp.transform.position.y, 2);
        Assert.Equal(1, AttackInventory.GetSingleton().GetCurrentCount(AmmoType.WHELP));
        Host.RunFor(2);
        Assert.True(whelp.transform.position.y > 9);   // let go low, it rises to keep 10 up

        Click(UI, "Retreat");
        Assert.True(RunUntil(() => View == GameViewController.GameView.AttackResults));
        Assert.Equal(GameViewBehaviour.GetLocalizedText("attack_Results.defeat"), Results.resultLabel.text);
        Assert.True(Results.lostLootDialog.activeSelf);
        // After the retreat the economy still lists the one troop housing, and the troop save
        // still names WHELP.
        Assert.Single(StaticGameUtility.economyData.troopHousings);
        Assert.Contains("WHELP", PlayerPrefs.GetString(SaveGameStateManager.troopFilename));

        Click(Results, "Continue");
        Assert.True(RunUntil(() => Application.loadedLevelName == "Main" && CastleShown(), 5));
        // Back in Main one of the two whelps is still housed; the deployed one is spent.
        Assert.Single(UnityEngine.Object.FindObjectOfType<TroopHousing>().housedTroops);
    }

    [Fact]
    public void WithoutHousedTroopsTheTargetIsNotAttacked()
    {
        StartAttack("Alice");
        Click(UI, "pve_tutorial");
        // With nothing housed, choosing the level sets no_ammo on the target choice's animator.
        // Two seconds later the view is still SelectTarget and no target castle is set.
        Assert.True(Find<UISelectTarget>().GetComponent<Animator>().GetBool("no_ammo"));
        Host.RunFor(2);
        Assert.Equal(GameViewController.GameView.SelectTarget, View);
        Assert.Null(StaticGameUtility.targetCastle);
    }

    [Fact]
    public void LaunchedAmmoIsSpentWithTheDragVelocityAndTheAttackEndsFiveSecondsAfterForcesAreSpent()
    {
        StartAttack("Alice", AmmoType.AMMO_STONE);
        Click(UI, "pve_tutorial");
        Assert.True(RunUntil(Attacking));
        Host.RunFor(1);   // the castle has settled
        float damage = CastleDamage();
        Transform launchPosition = GameObject.Find("Launcher").GetComponent<AerialLauncher>().launchPosition;
        Animator attackAnimator = UIAttack.GetComponent<Animator>();
        Click(UIAttack.ammoButtons[0].GetComponent<Button>());
        Vector3 start = new Vector3(640, 360, 0);
        // A pull of (-40, -40) pixels launches the stone from launchPosition at (6.25, 6.25),
        // against the drag. That is 0.15625 units per second for each pixel of pull.
        DragOn(AttackSurface, start, start + new Vector3(-40, -40, 0));
        Projectile stone = UnityEngine.Object.FindObjectOfType<Projectile>();
        Assert.NotNull(stone);
        Assert.Equal(launchPosition.position, stone.transform.position);
        Vector2 velocity = stone.GetComponent<Rigidbody2D>().velocity;
        Assert.Equal(6.25f, velocity.x, 3);
        Assert.Equal(6.25f, velocity.y, 3);
        Assert.Equal(0, AttackInventory.GetSingleton().GetCurrentCount(AmmoType.AMMO_STONE));
        Assert.False(attackAnimator.GetBool("no_ammo"));
        // The second drag comes after the only stone is spent. It must set no_ammo and log nothing
        // containing Exception.
        string errors = ErrorsDuring(() => DragOn(AttackSurface, start, start + new Vector3(-40, -40, 0)));
        Assert.True(attackAnimator.GetBool("no_ammo"));
        Assert.DoesNotContain("Exception", errors);   // the drag goes no further with no ammo selected

        Assert.True(RunUntil(() => CastleDamage() > damage + 1, 5));   // it flies into the castle
        // The stone must be gone before the clock jump, so that the wait after forces are spent
        // starts here.
        Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<Projectile>() == null, 3));
        Host.Frame();
        Assert.Equal(GameViewController.GameView.Attack, View);
        // Jumping 6 s passes the 5 s wait and ends the attack. The stone was the only troop, so
        // there is no victory loot and no troop housing is left.
        Helper.debugJumpedTime += 6;
        Assert.True(RunUntil(() => View == GameViewController.GameView.AttackResults, 3));
        Assert.False(Results.victoryLootDialog.activeSelf);
        Assert.Empty(StaticGameUtility.economyData.troopHousings);
    }

    [Fact]
    public void TheAttackEndsInDefeatWhenTimeRunsOut()
    {
        StartAttack("Alice", AmmoType.WHELP);
        Click(UI, "pve_tutorial");
        Assert.True(RunUntil(Attacking));
        Host.RunFor(1);
        Assert.Equal(GameViewController.GameView.Attack, View);
        // 181 s of jumped time ends the battle in defeat, and the unused whelp keeps its housing.
        Helper.debugJumpedTime += 181;
        Assert.True(RunUntil(() => View == GameViewController.GameView.AttackResults, 3));
        Assert.Equal(GameViewBehaviour.GetLocalizedText("attack_Results.defeat"), Results.resultLabel.text);
        Assert.Single(StaticGameUtility.economyData.troopHousings);
    }

    [Fact]
    public void StarsFollowTheRoomsDestroyedAndTheThroneRoomAndDestroyingAllIsAVictory()
    {
        StartAttack("Alice", AmmoType.WHELP);
        Click(UI, "pve_tutorial");
        Assert.True(RunUntil(Attacking));
        Animator stars = UIAttack.GetComponent<Animator>();
        // Gold storage alone leaves bronze unset. Adding mana storage sets bronze but not silver,
        // and the view stays Attack until every room falls.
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
        // Destroying every room gives gold on the results animator and a victory with loot.
        Assert.True(Results.GetComponent<Animator>().GetBool("gold"));
        Assert.Equal(GameViewBehaviour.GetLocalizedText("attack_Results.victory"), Results.resultLabel.text);
        Assert.True(Results.victoryLootDialog.activeSelf);

        // Counted before the jump, so the check is that a finished battle sends no further
        // out-of-time event.
        int outOfTime = UnityEngine.Cloud.Analytics.UnityAnalytics.events.Count(e => e.Key == "battle_out_of_time");
        Helper.debugJumpedTime += 181;   // the battle's clock runs out behind the results
        Host.RunFor(0.5f);
        Assert.Equal(outOfTime, UnityEngine.Cloud.Analytics.UnityAnalytics.events.Count(e => e.Key == "battle_out_of_time"));
    }

    [Fact]
    public void RetreatAfterTheThroneRoomFellIsAVictory()
    {
        StartAttack("Alice", AmmoType.WHELP);
        Click(UI, "pve_tutorial");
        Assert.True(RunUntil(Attacking));
        // Losing only the throne room is enough for bronze, and retreating then counts as a
        // victory.
        DestroyRooms(room => room.type == BuildingPiece.BuildingType.THRONE_ROOM);
        Host.Frame();
        Assert.True(UIAttack.GetComponent<Animator>().GetBool("bronze"));
        Click(UI, "Retreat");
        Assert.True(RunUntil(() => View == GameViewController.GameView.AttackResults, 3));
        Assert.True(Results.victoryLootDialog.activeSelf);
    }

    [Fact]
    public void PvpAttackOnAnotherPlayersCastleIsReportedToTheDefendersBattleLog()
    {
        // Bob registers first. Alice then plays from her own persistentDataPath folder, so the two
        // saves stay apart.
        StartAndRegister("Bob");
        Restart();
        Application.persistentDataPath = System.IO.Path.Combine(dataFolder, "attacker");
        StartAttack("Alice", AmmoType.WHELP);
        int gold = StaticGameUtility.GetResource(ResourceManager.ResourceType.GOLD);
        Click(UI, "Random opponent");
        Assert.True(RunUntil(Attacking));
        var target = Assert.IsType<StaticGameUtility.PlayerCastleToAttack>(StaticGameUtility.targetCastle);
        Assert.Equal("Bob", target.playerName);
        // Bob's castle offers 90 gold. After the win the results show 90 coins and 60 mana, and
        // Alice's gold rises by exactly 90.
        Assert.Equal(90, target.gold);
        DestroyRooms(room => true);
        Assert.True(RunUntil(() => View == GameViewController.GameView.AttackResults, 3));
        Assert.Equal("90", Results.coinCount.text);
        Assert.Equal("60", Results.manaCount.text);
        Assert.Equal(gold + 90, StaticGameUtility.GetResource(ResourceManager.ResourceType.GOLD));
        Host.RunFor(1);

        Restart();
        Application.persistentDataPath = dataFolder;   // Bob's
        Application.LoadLevel(Scenes.First);
        Assert.True(RunUntil(CastleShown));
        // Bob sees exactly one log line: a LOSS to Alice with 90 gold and 60 mana stolen, marked
        // new, with the new-log flag set.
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
        Click(UI, "Random opponent");
        // No other player has registered here, so Random opponent returns to Main within 10 s with
        // no target set and the housing untouched.
        Assert.True(RunUntil(() => View == GameViewController.GameView.Main && Application.loadedLevelName == "Main" && CastleShown(), 10));
        Assert.Null(StaticGameUtility.targetCastle);
        Assert.Single(StaticGameUtility.economyData.troopHousings);
    }
}
