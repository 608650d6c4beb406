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
        new GameObject("GUI", typeof(AttackGUIView)).GetComponent<AttackGUIView>().currentViewMode = GUIViewController.ViewMode.ATTACK;
        var camera = new GameObject("Main camera", typeof(Camera));
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 0, -10);
        new GameObject("Save game", typeof(SaveGameStateManager));
        var ground = new GameObject("Ground", typeof(GroundPiece), typeof(Rigidbody2D), typeof(BoxCollider2D));
        ground.transform.position = new Vector3(0, -4, 0);
        ground.GetComponent<GroundPiece>().id = "ground";
        ground.GetComponent<Rigidbody2D>().isKinematic = true;
        new GameObject("Physics", typeof(TogglePhysics));
        new GameObject("Upgrades", typeof(UpgradeManager));
        new GameObject("Materials", typeof(ConstructionInventory));
        var construction = new GameObject("Construction", typeof(ConstructionSingleton)).GetComponent<ConstructionSingleton>();
        Templates.Fill(construction);
        foreach (GameObject room in new[] { construction.throneRoomTemplate, construction.goldGeneratorTemplate, construction.builderTemplate,
            construction.fireDefTemplate, construction.iceDefTemplate, construction.lightningDefTemplate, construction.archersTowerTemplate })
        {
            room.layer = LayerMask.NameToLayer("Rooms");
            room.GetComponent<BuildingPiece>().targetTags = new List<Target.TargetTag> { Target.TargetTag.Room };
        }
        construction.throneRoomTemplate.GetComponent<BuildingPiece>().targetTags.Add(Target.TargetTag.Room_HQ);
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

    /// <summary>The player's castle, with the towers given added, under attack; the castle holds 1000 gold.</summary>
    void Attack(params BuildingModel[] towers)
    {
        StartAndRegister("Defender");
        NetworkManager.GetSingleton().SaveTutorialProgress(TutorialManager.TutorialState.Done);   // a player past the tutorial
        Host.RunFor(0.5f);
        Restart();
        Application.LoadLevel(Scenes.First);
        Assert.True(RunUntil(CastleShown));
        Host.AddScene("Attack", BuildAttack);
        var data = (SaveGameStateManager.ConstructionData)StaticGameUtility.castleData.Clone();
        data.buildings.AddRange(towers);
        StaticGameUtility.targetCastle = new StaticGameUtility.PveCastleToAttack { data = data, gold = 1000 };
        Time.fixedDeltaTime = Host.frameTime;   // a physics step a frame, as the project may set it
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

    [Fact]
    public void FireTowerBallDamagesTheTroopsAroundItsTargetAndKillsThemReported()
    {
        Attack();   // the castle's fire tower stands at (4, 2), its launch point 2 above
        FlyingSoldierController target = Deploy(-4, 20), neighbour = Deploy(-5, 21), far = Deploy(40, 20);
        Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<FireBall>() != null, 2));
        FireBall ball = UnityEngine.Object.FindObjectOfType<FireBall>();
        Assert.Equal(new Vector2(-4, 20), ball.target);
        Assert.Equal(new Vector3(4, 4, 0), ball.transform.position);

        Host.Frame();   // it sets off
        ball.transform.position = new Vector3(-4, 20, 0);   // where the engine would have moved it
        Host.Frame();
        Assert.True(ball == null);
        Assert.Equal(30, target.forceTaken);
        Assert.Equal(30, neighbour.forceTaken);
        Assert.Equal(0, far.forceTaken);
        Assert.Empty(reports.destroyed);

        Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<FireBall>() != null, 4));
        Host.Frame();
        UnityEngine.Object.FindObjectOfType<FireBall>().transform.position = new Vector3(-4, 20, 0);
        Host.Frame();
        Assert.True(target == null && neighbour == null && far != null);
        Assert.Equal(2, reports.destroyed.Count);
    }
}
