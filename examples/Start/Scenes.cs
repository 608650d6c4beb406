// The host's scene table: the objects the start flow's scenes hold, as Unity would load them.
// The start example and the tests share it.
using System;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    public const string First = "First";

    /// <summary>The objects of the loaded UI scene, for the host to act as the player.</summary>
    public static UIRegister register;
    public static UIDialogWindow dialog;

    public static void AddAll()
    {
        string[] layers = { "Pieces", "Rooms", "Ground", "RoomFloors", "Grid", "Soldier", "SoldierFeet", "ConstructionSmalleInner", "Above UI" };
        for (int i = 0; i < layers.Length; i++)
            LayerMask.SetLayerName(8 + i, layers[i]);
        Host.AddScene(First, () => new GameObject("SceneSwitcher", typeof(SceneSwitcher)));
        Host.AddScene("Init", () => new GameObject("GameInit", typeof(GameInit)));
        Host.AddScene("UI", BuildUI);
        Host.AddScene("StartScreen", () => new GameObject("GUI", typeof(GUIViewController)).GetComponent<GUIViewController>().currentViewMode = GUIViewController.ViewMode.START);
        Host.AddScene("Main", BuildMain);
    }

    public static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    public static GameObject View(GameObject root, GameViewController.GameView view, params Type[] components)
    {
        GameObject go = Child(root, view + " view", typeof(UIGameView));
        go.GetComponent<UIGameView>().gameView = view;
        foreach (Type type in components)
            go.AddComponent(type);
        return go;
    }

    static void BuildUI()
    {
        var root = new GameObject("UI");
        Child(root, "Game views", typeof(GameViewController), typeof(GameViewData), typeof(LanguageController), typeof(TutorialManager), typeof(AudioManager));
        GameObject uiCamera = Child(root, "UI camera", typeof(Camera), typeof(UICameraController));
        uiCamera.GetComponent<Camera>().orthographic = true;
        uiCamera.GetComponent<Camera>().orthographicSize = 5;
        View(root, GameViewController.GameView.Start, typeof(UIStart));
        GameObject registerView = View(root, GameViewController.GameView.Register, typeof(UIRegister));
        register = registerView.GetComponent<UIRegister>();
        register.registerButton = Child(registerView, "Register button", typeof(Button)).GetComponent<Button>();

        GameObject dialogRoot = Child(root, "Dialog", typeof(UIDialogWindow));
        dialog = dialogRoot.GetComponent<UIDialogWindow>();
        dialog.window = Child(dialogRoot, "Window");
        dialog.text = Child(dialog.window, "Text", typeof(Text)).GetComponent<Text>();
        dialog.buttonTemplate = Child(dialog.window, "Button", typeof(Button)).GetComponent<Button>();
        Child(dialog.buttonTemplate.gameObject, "Label", typeof(Text));
        dialog.window.SetActive(false);
        root.AddComponent<UITester>().canvasRoot = root;
    }

    /// <summary>The castle objects the Main, Build, Validate and Attack scenes hold, under the scene's view controller.</summary>
    public static ConstructionSingleton Castle(Type gui, GUIViewController.ViewMode mode)
    {
        ((GUIViewController)new GameObject("GUI", gui).GetComponent(gui)).currentViewMode = mode;
        var camera = new GameObject("Main camera", typeof(Camera), typeof(PinchZoom));
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 0, -10);
        camera.GetComponent<Camera>().orthographic = true;
        camera.GetComponent<Camera>().orthographicSize = 10;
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
        var construction = new GameObject("Construction", typeof(ConstructionSingleton)).GetComponent<ConstructionSingleton>();
        Templates.Fill(construction);
        return construction;
    }

    static void BuildMain()
    {
        Castle(typeof(MainGUIView), GUIViewController.ViewMode.MAIN);
    }
}
