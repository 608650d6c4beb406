// Job 13, defend: the towers of an attacked castle shoot the troops, the troops damage the rooms.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class DefenceTests : GameWorld
{
    static string Xml<T>(T data)
    {
        var stream = new System.IO.MemoryStream();
        new System.Xml.Serialization.XmlSerializer(typeof(T)).Serialize(stream, data);
        return System.Text.Encoding.UTF8.GetString(stream.ToArray());
    }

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
        GameObject.Find("Dropper").GetComponent<AerialLauncher>().Tap(new PointerEventData(null) { position = Camera.main.WorldToScreenPoint(new Vector3(x, y, 0)) });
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

    // The ball reaches its target, where the engine would have moved it.
    static void Land(PosTargetAmmoBase ball)
    {
        ball.transform.position = ball.target;
        Host.Frame();
        Assert.True(ball == null);
    }

    static float Frozen(SoldierBaseController troop)
    {
        return (float)typeof(SoldierBaseController).GetField("freezedFor", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(troop);
    }

    [Fact]
    public void FireTowerBallDamagesTheTroopsAroundItsTargetAndKillsThemReported()
    {
        Attack();   // the castle's fire tower stands at (4, 2), its launch point 2 above
        FlyingSoldierController target = Deploy(-4, 20), neighbour = Deploy(-5, 21), far = Deploy(40, 20);
        FireBall ball = Shot<FireBall>();
        Assert.True(Vector2.Distance(new Vector2(-4, 20), ball.target) < 0.01f);
        Assert.Equal(new Vector3(4, 4, 0), ball.transform.position);
        Land(ball);
        Assert.Equal(30, target.forceTaken);
        Assert.Equal(30, neighbour.forceTaken);
        Assert.Equal(0, far.forceTaken);
        Assert.Equal(3, LivingUnitHuds());

        Land(Shot<FireBall>());
        Assert.True(target == null && neighbour == null && far != null);
        Assert.Equal(1, LivingUnitHuds());
    }

    [Fact]
    public void IceTowerShootsTheClosestTroopBetweenItsRangesAndItsBallFreezesThoseAround()
    {
        Attack(Tower(BuildingPiece.BuildingType.ICE_DEF, 40, 2));   // launch point (40, 4); ranges 3 to 18, splash 4
        FlyingSoldierController tooClose = Deploy(41, 5), tooFar = Deploy(40, 22.5f), further = Deploy(35, 14), closest = Deploy(40, 14);
        IceBall ball = Shot<IceBall>();
        Assert.True(Vector2.Distance(new Vector2(40, 14), ball.target) < 0.01f);
        Land(ball);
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

    [Fact]
    public void ArchersTowerShootsStraightAtAnOpenTroopAndLobsOverAWallOntoAnother()
    {
        Attack(new[] { Tower(BuildingPiece.BuildingType.ARCHERS_TOWER, 40, -2) },   // launch point (40, 0); shoots to the left
            new PieceModel { id = "post", pieceType = ConstructionPiece.PieceType.WOOD, posX = 35, posY = -2, rotZ = 1, scaleX = 1, scaleY = 4, mass = 8, startPointId = "post-foot", endPointId = "post-top" });
        Deploy(30, -3);   // behind the wall, open from above
        Deploy(50, 0);    // behind the tower
        Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<Arrow>() != null, 1));
        Vector2 lob = UnityEngine.Object.FindObjectOfType<Arrow>().GetComponent<Rigidbody2D>().velocity;
        Assert.Equal(15, lob.magnitude, 3);
        Assert.True(lob.x < 0 && lob.y > 2 * -lob.x);

        UnityEngine.Object.DestroyImmediate(UnityEngine.Object.FindObjectOfType<Arrow>().gameObject);
        Deploy(30, 1);    // in the open
        Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<Arrow>() != null, 2));
        Vector2 direct = UnityEngine.Object.FindObjectOfType<Arrow>().GetComponent<Rigidbody2D>().velocity;
        Assert.Equal(30, direct.magnitude, 3);
        Assert.True(direct.x < 0 && Math.Abs(direct.y) < -direct.x);
    }

    [Fact]
    public void TroopHittingARoomTakesItsShareOfLootAndDestroysItPastWhatItEndures()
    {
        Attack();
        BuildingPiece generator = Room(BuildingPiece.BuildingType.GOLD_GENERATOR);   // at (-4, -2), 4 by 4; endures 360
        AttackManager attack = UnityEngine.Object.FindObjectOfType<AttackManager>();
        Deploy(-8.5f, -2);   // beside it, the roof in between no more; its spit hits for 6 a second, landing up to 1.4 s after it leaves
        Assert.True(RunUntil(() => generator.forceTaken > 0, 2));
        Assert.Equal(6, generator.forceTaken);
        float share = StaticGameUtility.targetCastle.gold / 2f;   // the defender's loot, shared by the generator and the throne room
        Assert.Equal(share * 6 / 360, attack.raidedGold, 3);

        generator.forceTaken = 357;
        Assert.True(RunUntil(() => generator == null, 2.5f));
        Assert.Equal(share * (6 + 3) / 360, attack.raidedGold, 3);
        Assert.DoesNotContain(Rooms(), r => r.type == BuildingPiece.BuildingType.GOLD_GENERATOR);
    }
}

