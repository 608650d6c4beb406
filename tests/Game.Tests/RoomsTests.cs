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
        Host.AddScene("Build", () => Castle(typeof(BuildGUIView), GUIViewController.ViewMode.BUILD));
        Host.AddScene("Validate", () => {
            Castle(typeof(GUIViewController), GUIViewController.ViewMode.VALIDATE);
            validator = new GameObject("Validator", typeof(ConstructionValidator)).GetComponent<ConstructionValidator>();
            validator.posErrorAllowed = 0.5f;
            validator.rotErrorAllowed = 10;
            validator.secondsToWait = 2;
            validator.timeScaleForValidation = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
        });
    }

    // The castle objects a scene holds (as Scenes.BuildMain does for Main), under the given view controller.
    static void Castle(Type gui, GUIViewController.ViewMode mode)
    {
        ((GUIViewController)new GameObject("GUI", gui).GetComponent(gui)).currentViewMode = mode;
        var camera = new GameObject("Main camera", typeof(Camera));
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 0, -10);
        camera.GetComponent<Camera>().orthographic = true;
        new GameObject("Save game", typeof(SaveGameStateManager));
        var ground = new GameObject("Ground", typeof(GroundPiece), typeof(Rigidbody2D), typeof(BoxCollider2D));
        ground.transform.position = new Vector3(0, -4, 0);
        ground.GetComponent<GroundPiece>().id = "ground";
        ground.GetComponent<Rigidbody2D>().isKinematic = true;
        ground.GetComponent<BoxCollider2D>().size = new Vector2(200, 0.1f);
        new GameObject("Physics", typeof(TogglePhysics));
        new GameObject("Resources", typeof(ResourceManager));
        new GameObject("Inventory", typeof(ConstructionInventory));
        new GameObject("Upgrades", typeof(UpgradeManager));
        Templates.Fill(new GameObject("Construction", typeof(ConstructionSingleton)).GetComponent<ConstructionSingleton>());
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
}
