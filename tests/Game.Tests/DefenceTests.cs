// Defence: the towers of an attacked castle shoot the troops, the troops damage the rooms.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class DefenceTests : GameWorld
{
    /// <summary>A player's castle, with the rooms and walls given added and saved, is attacked by another player with five housed whelps.</summary>
    void Attack(BuildingModel[] towers, params PieceModel[] walls)
    {
        StartAndRegister("Defender");
        SaveGameStateManager.ConstructionData castle = StaticGameUtility.castleData;
        castle.buildings.AddRange(towers);
        foreach (PieceModel wall in walls)
        {
            castle.connectionPoints.Add(new ConnectionPointModel { id = wall.startPointId, posX = wall.posX, posY = wall.posY - wall.scaleY / 2, isFoundation = true });
            castle.connectionPoints.Add(new ConnectionPointModel { id = wall.endPointId, posX = wall.posX, posY = wall.posY + wall.scaleY / 2 });
            castle.pieces.Add(wall);
        }
        NetworkManager.GetSingleton().DoSaveCastle(Xml(castle));
        Host.RunFor(0.5f);
        Restart();
        Application.persistentDataPath = System.IO.Path.Combine(dataFolder, "attacker");
        StartPastTutorial("Attacker");
        AttackTests.HouseTroops(Enumerable.Repeat(AerialLauncher.AmmoType.WHELP, 5).ToArray());
        Click(UI, "Attack button");
        Assert.True(RunUntil(() => Application.loadedLevelName == "SelectTarget"));
        Time.fixedDeltaTime = Host.frameTime;   // one physics step a frame: with two, a landed ball could hit twice before it is gone
        Click(UI, "Random opponent");
        Assert.True(RunUntil(() => Application.loadedLevelName == "Attack" && Rooms().Length > 0));
        Host.Frame();
        Click(Find<UIAttack>().troopButtons[0].GetComponent<UnityEngine.UI.Button>());
    }

    void Attack(params BuildingModel[] towers) { Attack(towers, new PieceModel[0]); }

    static int LivingUnitHuds() { return Find<HudController>().GetComponentsInChildren<UIUnitHud>().Length; }

    static BuildingModel Tower(BuildingPiece.BuildingType type, float x, float y)
    {
        return new BuildingModel { id = type.ToString(), buildingType = type, posX = x, posY = y, isBuilt = true };
    }

    static BuildingPiece[] Rooms() { return UnityEngine.Object.FindObjectsOfType<BuildingPiece>(); }

    static BuildingPiece Room(BuildingPiece.BuildingType type) { return Rooms().Single(r => r.type == type); }

    // The dropper lets a whelp go where the player taps.
    static FlyingSoldierController Deploy(float x, float y)
    {
        TapAt(AttackSurface, Camera.main.WorldToScreenPoint(new Vector3(x, y, 0)));
        return UnityEngine.Object.FindObjectsOfType<FlyingSoldierController>().Single(s => Vector2.Distance(s.transform.position, new Vector2(x, y)) < 0.01f);
    }

    // The next ball a tower fires, once it has set off from the launch point.
    static T Shot<T>() where T : PosTargetAmmoBase
    {
        Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<T>() != null, 5));
        T ball = UnityEngine.Object.FindObjectOfType<T>();
        Host.Frame();
        return ball;
    }

    static float Frozen(SoldierBaseController troop)
    {
        return (float)typeof(SoldierBaseController).GetField("freezedFor", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(troop);
    }

    // A whelp let go below 10 rises to 10; it hovers there while a room or wall is within its reach below.

    [Fact]
    public void FireTowerBallFliesToItsTargetDamagesItAndTheNextKillsItReported()
    {
        Attack();   // the castle's fire tower stands at (4, 2), its launch point 2 above; range 3 to 20
        FlyingSoldierController target = Deploy(-4, 10), far = Deploy(40, 10);
        FireBall ball = Shot<FireBall>();
        Assert.True(Vector2.Distance(target.transform.position, ball.target) < 0.1f);
        Assert.True(RunUntil(() => ball == null, 3));   // it flies there
        Assert.Equal(30, target.forceTaken);
        Assert.Equal(0, far.forceTaken);
        Assert.Equal(2, LivingUnitHuds());

        Assert.True(RunUntil(() => target == null, 5));
        Assert.True(far != null);
        Assert.Equal(1, LivingUnitHuds());
    }

    [Fact]
    public void IceTowerShootsTheClosestTroopBetweenItsRangesAndItsBallFreezesThoseAround()
    {
        Attack(Tower(BuildingPiece.BuildingType.ICE_DEF, 40, 2));   // launch point (40, 4); ranges 3 to 18, splash 4
        FlyingSoldierController tooFar = Deploy(56, 13.2f), further = Deploy(31, 11), closest = Deploy(46, 11), tooClose = Deploy(38.5f, 3);
        IceBall ball = Shot<IceBall>();
        Assert.True(Vector2.Distance(closest.transform.position, ball.target) < 0.1f);
        Assert.True(RunUntil(() => ball == null, 3));
        Assert.Equal(15, closest.forceTaken);
        Assert.Equal(2, Frozen(closest));
        foreach (FlyingSoldierController other in new[] { tooClose, tooFar, further })
        {
            Assert.Equal(0, other.forceTaken);
            Assert.Equal(0, Frozen(other));
        }
    }

    [Fact]
    public void LightningStrikesAtOnceAtItsReloadRateAndKillsOnlyPastTheHitPoints()
    {
        Attack(Tower(BuildingPiece.BuildingType.LIGHTNING_DEF, 40, 2));   // damage 40 every 2.5 s; a whelp has 40 hit points
        FlyingSoldierController troop = Deploy(40, 10);
        Assert.True(RunUntil(() => troop.forceTaken > 0, 1));
        float first = Time.time;
        Assert.Equal(40, troop.forceTaken);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<LineRenderer>());
        Assert.True(troop != null);
        Assert.Equal(1, LivingUnitHuds());

        Assert.True(RunUntil(() => troop == null, 3));
        Assert.InRange(Time.time - first, 2.5f, 2.6f);
        Assert.Equal(0, LivingUnitHuds());
    }

    // The next arrow the tower lets fly, as it leaves the bow.
    static Vector2 NextArrow(float seconds)
    {
        Arrow[] flying = UnityEngine.Object.FindObjectsOfType<Arrow>();
        Assert.True(RunUntil(() => UnityEngine.Object.FindObjectsOfType<Arrow>().Except(flying).Any(), seconds));
        return UnityEngine.Object.FindObjectsOfType<Arrow>().Except(flying).Single().GetComponent<Rigidbody2D>().velocity;
    }

    [Fact]
    public void ArchersTowerLobsOverAWallOntoAHiddenTroopAndShootsStraightAtAnOpenOne()
    {
        Attack(new[] { Tower(BuildingPiece.BuildingType.ARCHERS_TOWER, 40, -2) },   // launch point (40, 0); shoots to the left
            new PieceModel { id = "post", pieceType = ConstructionPiece.PieceType.WOOD, posX = 35, posY = 0, rotZ = 1, scaleX = 1, scaleY = 8, mass = 16, startPointId = "post-foot", endPointId = "post-top" });
        Deploy(30, -3);   // behind the wall, open from above
        Deploy(50, 0);    // behind the tower
        Vector2 lob = NextArrow(1);
        Assert.Equal(15, lob.magnitude, 3);
        Assert.True(lob.x < 0 && lob.y > 2 * -lob.x);

        Deploy(33, 9);    // in the open, closer
        Vector2 direct = NextArrow(2);
        Assert.Equal(30, direct.magnitude, 3);
        Assert.True(direct.x < 0 && direct.y > 0 && direct.y < 2.5f * -direct.x);
    }

    [Fact]
    public void AWhelpFliesToARoomAndItsSpitTakesTheRoomsShareOfTheLoot()
    {
        Attack(Tower(BuildingPiece.BuildingType.GOLD_STORAGE, 20, -2));   // standing alone, open from above
        BuildingPiece storage = Room(BuildingPiece.BuildingType.GOLD_STORAGE);
        AttackManager attack = UnityEngine.Object.FindObjectOfType<AttackManager>();
        Host.RunFor(0.5f);   // it has settled on the ground
        float taken = storage.forceTaken, raided = attack.raidedGold;
        FlyingSoldierController whelp = Deploy(26, 20);   // its spit hits for 6 a second, flying 5 a second
        Assert.True(RunUntil(() => storage.forceTaken > taken, 8));
        Assert.True(whelp.transform.position.y < 20);   // it came down to reach it
        Assert.Equal(6, storage.forceTaken - taken, 3);
        float share = StaticGameUtility.targetCastle.gold / 3f;   // the defender's gold, shared by the generator, the throne room and the storage
        Assert.Equal(share * 6 / storage.forceToEndure, attack.raidedGold - raided, 3);
    }
}
