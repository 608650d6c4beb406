// Job 13, defend: the towers of an attacked castle shoot the troops, the troops damage the rooms.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class DefenceTests : GameWorld
{
    // The report of the troops' deaths, as the HUD gets it.
    class UnitReports : GameViewBehaviour, IUnitCreatedHandler
    {
        public readonly List<SoldierBaseController> destroyed = new List<SoldierBaseController>();
        public void OnUnitCreated(SoldierBaseController soldier) { }
        public void OnUnitDestroyed(SoldierBaseController soldier) { destroyed.Add(soldier); }
    }

    GameObject whelp;
    UnitReports reports;

    static GameObject Part(GameObject parent, string name, Vector3 at, params Type[] components)
    {
        GameObject part = Host.Prefab(name, components);
        part.transform.SetParent(parent.transform, false);
        part.transform.localPosition = at;
        return part;
    }

    // The Attack scene: the castle under attack with its towers, the attack's managers and a whelp template.
    void BuildAttack()
    {
        ConstructionSingleton construction = Scenes.Castle(typeof(AttackGUIView), GUIViewController.ViewMode.ATTACK);
        FireDef fire = construction.fireDefTemplate.GetComponent<FireDef>();
        fire.ammo = Host.Prefab("Fire ball", typeof(Rigidbody2D), typeof(FireBall));
        fire.ammo.GetComponent<FireBall>().hitEffectTemplate = Host.Prefab("Fire hit");
        fire.launchTransform = Part(fire.gameObject, "Launch point", new Vector3(0, 2, 0)).transform;
        IceDef ice = construction.iceDefTemplate.GetComponent<IceDef>();
        ice.ammo = Host.Prefab("Ice ball", typeof(Rigidbody2D), typeof(IceBall));
        ice.ammo.GetComponent<IceBall>().hitEffectTemplate = Host.Prefab("Ice hit");
        ice.launchTransform = Part(ice.gameObject, "Launch point", new Vector3(0, 2, 0)).transform;
        LightningDef lightning = construction.lightningDefTemplate.GetComponent<LightningDef>();
        lightning.effectPrefab = Host.Prefab("Bolt", typeof(LineRenderer));
        lightning.launchTransform = Part(lightning.gameObject, "Launch point", new Vector3(0, 2, 0)).transform;
        ArchersTower archers = construction.archersTowerTemplate.GetComponent<ArchersTower>();
        archers.ammo = Host.Prefab("Arrow", typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(Arrow));
        archers.launchTransform = Part(archers.gameObject, "Launch point", new Vector3(0, 2, 0)).transform;
        archers.launcherToAim = Part(archers.gameObject, "Bow", new Vector3(0, 2, 0));

        new GameObject("Attack", typeof(AttackManager)).GetComponent<AttackManager>().battleLastsSeconds = 180;
        new GameObject("Inventory", typeof(AttackInventory));
        reports = new GameObject("Reports", typeof(UnitReports)).GetComponent<UnitReports>();

        whelp = Host.Prefab("Whelp", typeof(Rigidbody2D), typeof(FlyingSoldierController));
        FlyingSoldierController flier = whelp.GetComponent<FlyingSoldierController>();
        flier.type = SoldierBaseController.SoldierType.WHELP;
        flier.targetTags = new List<Target.TargetTag> { Target.TargetTag.Troop, Target.TargetTag.Flying };
        flier.preferredTarget = new List<Target.TargetTag> { Target.TargetTag.Room };
        flier.attackRange = 3;
        flier.visionRange = 30;
        flier.attackDelay = 0.2f;
        GameObject body = Part(whelp, "Body", Vector3.zero, typeof(BoxCollider2D));
        body.layer = LayerMask.NameToLayer("Soldier");
        flier.modelAnimator = Part(whelp, "Model", Vector3.zero, typeof(Animator)).GetComponent<Animator>();
        flier.modelTransform = flier.modelAnimator.transform;
        flier.projectile = Part(whelp, "Spit", Vector3.zero, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
    }

    /// <summary>The castle of a player past the tutorial, with the towers given added, under attack by five housed whelps; it holds 1000 gold.</summary>
    void Attack(params BuildingModel[] towers)
    {
        StartAndRegister("Defender");
        FinishTutorialAndRestart();
        Application.LoadLevel(Scenes.First);
        Assert.True(RunUntil(CastleShown));
        Host.AddScene("Attack", BuildAttack);
        var data = (SaveGameStateManager.ConstructionData)StaticGameUtility.castleData.Clone();
        data.buildings.AddRange(towers);
        for (int i = 0; i < 5; i++)
            StaticGameUtility.economyData.troopHousings.Add(new TroopHousingModel { buildingId = "room-throne", type = AerialLauncher.AmmoType.WHELP });
        StaticGameUtility.targetCastle = new StaticGameUtility.PveCastleToAttack { data = data, gold = 1000 };
        Time.fixedDeltaTime = Host.frameTime;   // one physics step a frame: with two, a landed ball could hit twice before it is gone
        GUIViewController.GetSingleton().ToAttack();
        Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<AttackManager>() != null && Rooms().Length > 0));
        Host.Frame();
    }

    static BuildingModel Tower(BuildingPiece.BuildingType type, float x, float y)
    {
        return new BuildingModel { id = type.ToString(), buildingType = type, posX = x, posY = y, isBuilt = true };
    }

    static BuildingPiece[] Rooms() { return UnityEngine.Object.FindObjectsOfType<BuildingPiece>(); }

    static BuildingPiece Room(BuildingPiece.BuildingType type) { return Rooms().Single(r => r.type == type); }

    FlyingSoldierController Deploy(float x, float y)
    {
        GameObject troop = UnityEngine.Object.Instantiate(whelp);
        troop.transform.position = new Vector3(x, y, 0);
        return troop.GetComponent<FlyingSoldierController>();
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
        Assert.Equal(new Vector2(-4, 20), ball.target);
        Assert.Equal(new Vector3(4, 4, 0), ball.transform.position);
        Land(ball);
        Assert.Equal(30, target.forceTaken);
        Assert.Equal(30, neighbour.forceTaken);
        Assert.Equal(0, far.forceTaken);
        Assert.Empty(reports.destroyed);

        Land(Shot<FireBall>());
        Assert.True(target == null && neighbour == null && far != null);
        Assert.Equal(2, reports.destroyed.Count);
    }

    [Fact]
    public void IceTowerShootsTheClosestTroopBetweenItsRangesAndItsBallFreezesThoseAround()
    {
        Attack(Tower(BuildingPiece.BuildingType.ICE_DEF, 40, 2));   // launch point (40, 4); ranges 3 to 18, splash 4
        FlyingSoldierController tooClose = Deploy(41, 5), tooFar = Deploy(40, 22.5f), further = Deploy(35, 14), closest = Deploy(40, 14);
        IceBall ball = Shot<IceBall>();
        Assert.Equal(new Vector2(40, 14), ball.target);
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
        Assert.Empty(reports.destroyed);

        Assert.True(RunUntil(() => troop == null, 3));
        Assert.InRange(Time.time - first, 2.5f, 2.6f);
        Assert.Single(reports.destroyed);
    }

    [Fact]
    public void ArchersTowerShootsStraightAtAnOpenTroopAndLobsOverAWallOntoAnother()
    {
        Attack(Tower(BuildingPiece.BuildingType.ARCHERS_TOWER, 40, -2));   // launch point (40, 0); shoots to the left
        var wall = new GameObject("Wall", typeof(BoxCollider2D));
        wall.layer = LayerMask.NameToLayer("Pieces");
        wall.transform.position = new Vector3(35, -1.5f, 0);
        wall.GetComponent<BoxCollider2D>().size = new Vector2(1, 3);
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
        Deploy(-4, 1.5f);   // its spit hits for 6 a second, landing up to 1.4 s after it leaves
        Assert.True(RunUntil(() => generator.forceTaken > 0, 2));
        Assert.Equal(6, generator.forceTaken);
        Assert.Equal(500f * 6 / 360, attack.raidedGold, 3);   // 1000 gold shared by the generator and the throne room

        generator.forceTaken = 357;
        Assert.True(RunUntil(() => generator == null, 2.5f));
        Assert.Equal(500f * (6 + 3) / 360, attack.raidedGold, 3);
        Assert.DoesNotContain(Rooms(), r => r.type == BuildingPiece.BuildingType.GOLD_GENERATOR);
    }
}
