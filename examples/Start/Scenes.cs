// The host's scene table: every scene the game loads, with the objects its scripts need, as Unity would load them.
// The UI scene holds a view for every game view with the UI scripts and the fields they bind; each button and
// slider calls the handler its script offers for it. The start example and the tests share it.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GameView = GameViewController.GameView;
using Mode = GUIViewController.ViewMode;
using Resource = GameViewData.Resource;
using State = TutorialManager.TutorialState;

/// <summary>
/// Scenes registers a builder with Host for each scene name, so loading a scene by name runs its
/// builder and creates that scene's objects; the builders set each script's fields and button
/// listeners the way a saved scene would. The only state the class keeps is register, which is set
/// while the UI scene is built and which Program reads to type the username.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Program passes this name to Application.LoadLevel right after AddAll, so AddAll has to run
    /// first. Otherwise no builder is registered under this name. The scene it names holds only a
    /// SceneSwitcher.
    /// </summary>
    public const string First = "First";

    /// <summary>The Register view's script, for the host to type the player's name.</summary>
    public static UIRegister register;

    /// <summary>
    /// Call this once, before any scene loads. It names the layers and registers every builder, but
    /// it creates no scene objects itself: each builder runs only when its scene is loaded.
    /// </summary>
    public static void AddAll()
    {
        // The names go to layers 8 and up in array order: "Pieces" is 8, "Rooms" 9, "Ground" 10,
        // and so on through "Above UI" at 16. Castle and BuildBuild look up "Ground" and "Grid"
        // with LayerMask.NameToLayer, so the names must be set before those scenes build.
        string[] layers = { "Pieces", "Rooms", "Ground", "RoomFloors", "Grid", "Soldier", "SoldierFeet", "ConstructionSmalleInner", "Above UI" };
        for (int i = 0; i < layers.Length; i++)
            LayerMask.SetLayerName(8 + i, layers[i]);
        // Every entry pairs a scene name with a builder delegate. The four GUI-only scenes near
        // the end create just a view controller in the matching mode, while Main, Build, Validate
        // and Attack also create a castle through Castle.
        Host.AddScene(First, () => new GameObject("SceneSwitcher", typeof(SceneSwitcher)));
        Host.AddScene("Init", () => new GameObject("GameInit", typeof(GameInit)));
        Host.AddScene("UI", BuildUI);
        Host.AddScene("StartScreen", () => Gui(typeof(GUIViewController), Mode.START));
        Host.AddScene("Main", BuildMain);
        Host.AddScene("Build", BuildBuild);
        Host.AddScene("Validate", BuildValidate);
        Host.AddScene("Attack", BuildAttack);
        Host.AddScene("SelectTarget", () => Gui(typeof(GUIViewController), Mode.SELECT_TARGET));
        Host.AddScene("FindOpponent", () => Gui(typeof(GUIViewController), Mode.FIND_OPPONENT));
        Host.AddScene("SyncError", () => Gui(typeof(GUIViewController), Mode.SERVER_SYNC_ERROR));
        Host.AddScene("ServerBlocks", () => Gui(typeof(GUIViewController), Mode.SERVER_BLOCKS));
    }

    /// <summary>
    /// This creates the object with its components and then parents it with worldPositionStays set
    /// to false, so its local position keeps the value it was created with instead of being shifted
    /// to hold its world position. Every nested object in the scenes is made this way.
    /// </summary>
    public static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>
    /// This returns the T that the listed components already brought, and adds T only when
    /// GetComponent finds none. For example, Part&lt;Text&gt;(parent, "Name") adds a Text, and
    /// Part&lt;UIResourceLabel&gt;(main, ..., typeof(Text)) creates the Text first and then adds
    /// the label script.
    /// </summary>
    static T Part<T>(GameObject parent, string name, params Type[] more) where T : Component
    {
        GameObject go = Child(parent, name, more);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>A text whose dictionary key LanguageLabel turns into the current language.</summary>
    static Text Label(GameObject parent, string key)
    {
        // The object is named after the key, and its text holds the key itself. LanguageLabel is
        // added only after that text is set.
        Text text = Part<Text>(parent, key);
        text.text = key;
        text.gameObject.AddComponent<LanguageLabel>();
        return text;
    }

    /// <summary>
    /// Every button gets an Image next to it. The actions are added as listeners in the order
    /// given, so they run in that order on a click. A button made with no actions, such as Buy or
    /// the dialog's button template, does nothing until some script adds a listener to it.
    /// </summary>
    static Button Button(GameObject parent, string name, params UnityAction[] onClick)
    {
        Button button = Part<Button>(parent, name, typeof(Image));
        foreach (UnityAction call in onClick)
            button.onClick.AddListener(call);
        return button;
    }

    /// <summary>
    /// The range is set here, before the listener is attached. Callers use 0 to 10 for audio
    /// volume, 0 to 4 for UI scale and 0 to 1 for camera tilt.
    /// </summary>
    static Slider Slider(GameObject parent, string name, float min, float max, UnityAction<float> changed)
    {
        Slider slider = Part<Slider>(parent, name);
        slider.minValue = min;
        slider.maxValue = max;
        slider.onValueChanged.AddListener(changed);
        return slider;
    }

    /// <summary>
    /// The object is named from the enum value, for example "Main view", and its
    /// UIGameView.gameView records which game view it stands for. The extra components are added
    /// after gameView is set.
    /// </summary>
    static GameObject View(GameObject root, GameView view, params Type[] components)
    {
        GameObject go = Child(root, view + " view", typeof(UIGameView));
        go.GetComponent<UIGameView>().gameView = view;
        foreach (Type type in components)
            go.AddComponent(type);
        return go;
    }

    /// <summary>
    /// The scene object is always named "GUI", and its mode is set right after creation. If gui is
    /// not GUIViewController or a subclass of it, the cast throws InvalidCastException.
    /// </summary>
    static GameObject Gui(Type gui, Mode mode)
    {
        var go = new GameObject("GUI", gui);
        ((GUIViewController)go.GetComponent(gui)).currentViewMode = mode;
        return go;
    }

    // ---- The UI scene ----

    static void BuildUI()
    {
        // Every UI object, including the views, overlays, effects, lighting and tester, hangs
        // under this single root.
        var root = new GameObject("UI");
        Child(root, "Event system", typeof(UnityEngine.EventSystems.EventSystem));
        // The shared UI controllers all sit on one object. The tutorial phases are assigned to it
        // right after creation, before any view is built.
        GameObject views = Child(root, "Game views", typeof(GameViewController), typeof(GameViewData), typeof(LanguageController), typeof(TutorialManager), typeof(AudioManager));
        views.GetComponent<TutorialManager>().phases = TutorialPhases();
        Camera uiCamera = Part<Camera>(root, "UI camera", typeof(UICameraController));
        uiCamera.orthographic = true;
        // For example, a screen 1080 pixels high gives a size of 540, so the camera spans 1080
        // units from top to bottom.
        uiCamera.orthographicSize = Screen.height / 2f;   // a screen-space canvas: one UI unit is one pixel

        Label(View(root, GameView.Start, typeof(UIStart)), "start.connecting");
        // The reference to the Register view's script is kept in the static field, so the host can
        // call OnUserNameChanged and OnRegisterClicked on it directly. The button wired just below
        // calls that same OnRegisterClicked.
        GameObject registerView = View(root, GameView.Register, typeof(UIRegister));
        register = registerView.GetComponent<UIRegister>();
        Label(registerView, "start.register.title");
        register.registerButton = Button(registerView, "Register button", register.OnRegisterClicked);
        Label(register.registerButton.gameObject, "start.register.button");

        // The game views are built in this order, each as its own child of root. The Start,
        // Register and FindOpponent views are built inline because each holds little more than a
        // label.
        MainView(root);
        BuildView(root);
        ValidateView(root);
        SelectTargetView(root);
        Label(View(root, GameView.FindOpponent, typeof(UIFindOpponent)), "find_opponent.searching");
        AttackView(root);
        AttackResultsView(root);
        ServerTrouble(root);

        // The overlays come after the views and sit beside them under the same root, not inside
        // any one view.
        CrystalPrompt(root);
        Dialog(root);
        Hud(root);
        Tutorial(root);
        Part<UITransition>(root, "Transition", typeof(Animator));
        var effects = Part<EffectManager>(root, "Effects");
        effects.effectPrefabs = new List<EffectManager.EffectPrefab>();
        // There is one prefab entry for each EffectType value. The template for each is looked up
        // by the value's name, and each entry has a prewarm count of 2.
        foreach (EffectManager.EffectType type in Enum.GetValues(typeof(EffectManager.EffectType)))
            effects.effectPrefabs.Add(new EffectManager.EffectPrefab { effectType = type, prefab = Templates.Effect(type.ToString()), prewarm = 2 });
        var lighting = Part<LightingController>(root, "Lighting");
        lighting.backgroundSolidCamera = Part<Camera>(root, "Background camera");
        // There are three profiles, named day, dusk and night, at brightness 1, 0.6 and 0.2.
        lighting.lightingProfiles = new List<LightingController.LightingProfile> { Lighting("day", 1f), Lighting("dusk", 0.6f), Lighting("night", 0.2f) };
        // UITester is given the whole UI root as its canvas root.
        root.AddComponent<UITester>().canvasRoot = root;
    }

    // A lighting profile: every light at the given brightness, the background a blue of that brightness.
    static LightingController.LightingProfile Lighting(string name, float brightness)
    {
        // Every light and the ambient colour share one grey of the given brightness. For dusk at
        // 0.6 that grey is (0.6, 0.6, 0.6), and zFadeColor is (0.3, 0.42, 0.6).
        var light = new Color(brightness, brightness, brightness, 1f);
        return new LightingController.LightingProfile { name = name, topLight = light, leftLight = light, rightLight = light, ambientColor = light,
            zFadeColor = new Color(0.5f * brightness, 0.7f * brightness, brightness, 1f), yFadeColor = light };
    }

    static void MainView(GameObject root)
    {
        GameObject main = View(root, GameView.Main);
        // There are six labels, each bound to one resource value, and each gets a
        // maxDeltaPerSecond of 1000. Gold and Mana each also get a bar just below.
        foreach (Resource resource in new[] { Resource.Gold, Resource.GoldCap, Resource.Mana, Resource.ManaCap, Resource.Crystal, Resource.CastleLevel })
        {
            UIResourceLabel label = Part<UIResourceLabel>(main, resource + " label", typeof(Text));
            label.resource = resource;
            label.maxDeltaPerSecond = 1000;
        }
        foreach (Resource resource in new[] { Resource.Gold, Resource.Mana })
        {
            UIResourceBar bar = Part<UIResourceBar>(main, resource + " bar", typeof(Image));
            bar.resource = resource;
            bar.maxDeltaPerSecond = 1000;
        }
        Part<UIPlayerInfoLabel>(main, "Player name", typeof(Text)).infoType = GameViewData.PlayerInfo.PlayerName;

        // The lambda looks up the view's UIGameView at click time and asks it for the "Build" view
        // by name.
        GameObject build = Button(main, "Build button", () => main.GetComponent<UIGameView>().RequestGameViewByName("Build")).gameObject;
        Label(build, "main.build");
        // The id "build" is the same string the highlights table in TutorialPhases gives GoToBuild
        // and GoToBuildAgain.
        build.AddComponent<TutorialHighlightTarget>().id = "build";
        // The enabler is given two tutorial states, GoToBuild and GoToBuildAgain, as the ones in
        // which the button is usable.
        build.AddComponent<TutorialButtonEnabler>().usableInStates = new List<State> { State.GoToBuild, State.GoToBuildAgain };
        GameObject attack = Button(main, "Attack button", () => main.GetComponent<UIGameView>().RequestGameViewByName("SelectTarget")).gameObject;
        Label(attack, "main.attack");
        // The Attack button's enabler is given an empty list, so no tutorial state is named as one
        // in which it is usable.
        attack.AddComponent<TutorialButtonEnabler>().usableInStates = new List<State>();

        UIBattleLogList log = Part<UIBattleLogList>(main, "Battle log", typeof(Animator));
        // The list object is a child of the log window, with a GridLayoutGroup to lay out the rows
        // made from the row template.
        log.list = Part<RectTransform>(log.gameObject, "List", typeof(RectTransform), typeof(GridLayoutGroup));
        log.battlelogRowPrefab = Templates.BattleLogRow();
        Label(log.gameObject, "battle_log.title");
        Label(Button(log.gameObject, "Close", log.OnHideBattleLogWindow).gameObject, "options.close");
        GameObject logButton = Button(main, "Battle log button", log.OnBattleLogShow).gameObject;
        Label(logButton, "main.battle_log");
        GameObject badge = Child(logButton, "Badge", typeof(Image));
        // The badge is an Image placed under the log button, and the notification script on the
        // button is given that image.
        logButton.AddComponent<UIBattleLogNotification>().image = badge.GetComponent<Image>();

        // The options window uses three sliders. Each slider's change event calls the matching
        // handler on UIOptions, and both the Close button and the Options button call TogglePop.
        UIOptions options = Part<UIOptions>(main, "Options", typeof(Animator));
        Label(options.gameObject, "options.title");
        options.audioVolumeSlider = Slider(options.gameObject, "Audio volume", 0, 10, options.OnAudioVolumeChanged);
        options.uiScaleSlider = Slider(options.gameObject, "UI scale", 0, 4, options.OnUIScaleChanged);
        options.tiltSlider = Slider(options.gameObject, "Camera tilt", 0, 1, options.OnCameraTiltChanged);
        Label(Button(options.gameObject, "Close", options.TogglePop).gameObject, "options.close");
        Label(Button(main, "Options button", options.TogglePop).gameObject, "main.options");

        InspectWindow(main);
        TrainWindow(main);
    }

    /// <summary>
    /// A queue slot is a UIQueueUnit with a Name text and a Count text. Both the inspect window's
    /// housing slots and the train window's queue use it.
    /// </summary>
    static UIQueueUnit QueueUnit(GameObject parent, string name)
    {
        UIQueueUnit unit = Part<UIQueueUnit>(parent, name);
        unit.unitName = Part<Text>(unit.gameObject, "Name");
        unit.countLabel = Part<Text>(unit.gameObject, "Count");
        return unit;
    }

    /// <summary>
    /// The upgrade cost and housing parts each sit under their own child object, which is stored in
    /// upgradeRoot and housingRoot. The window holds two housing slots.
    /// </summary>
    static void InspectWindow(GameObject main)
    {
        UIRoomInspectWindow inspect = Part<UIRoomInspectWindow>(main, "Inspect window", typeof(Animator));
        GameObject window = inspect.gameObject;
        inspect.roomName = Part<Text>(window, "Name");
        inspect.roomDescription = Part<Text>(window, "Description");
        Label(window, "main.inspect.level");
        inspect.roomLevel = Part<Text>(window, "Level");
        inspect.sprite = Part<Image>(window, "Sprite");
        inspect.upgradeButton = Button(window, "Upgrade", inspect.Upgrade);
        Label(inspect.upgradeButton.gameObject, "main.inspect.upgrade");
        inspect.trainButton = Button(window, "Train", inspect.Train);
        Label(inspect.trainButton.gameObject, "main.inspect.train");
        inspect.upgradeRoot = Child(window, "Upgrade cost");
        inspect.upgradeTime = Part<Text>(inspect.upgradeRoot, "Time");
        inspect.upgradeCost = Part<Text>(inspect.upgradeRoot, "Cost");
        inspect.goldIcon = Part<Image>(inspect.upgradeRoot, "Gold");
        inspect.manaIcon = Part<Image>(inspect.upgradeRoot, "Mana");
        inspect.housingRoot = Child(window, "Housing");
        Label(inspect.housingRoot, "main.inspect.housing");
        inspect.housingUnits = new List<UIQueueUnit> { QueueUnit(inspect.housingRoot, "Housed 1"), QueueUnit(inspect.housingRoot, "Housed 2") };
        inspect.housingCapacity = Part<Text>(inspect.housingRoot, "Capacity");
        inspect.problemLabel = Part<Text>(window, "Problem");
        Label(Button(window, "Close", inspect.Hide).gameObject, "main.inspect.close");
    }

    /// <summary>
    /// The train window has three unit entries and two queue slots. Both lists are filled in
    /// creation order, so index 0 is always "Unit 1" or "Queued 1".
    /// </summary>
    static void TrainWindow(GameObject main)
    {
        UITrainWindow train = Part<UITrainWindow>(main, "Train window", typeof(Animator));
        GameObject window = train.gameObject;
        Label(window, "train.title");
        train.roomName = Part<Text>(window, "Name");
        train.queueCapacityLabel = Part<Text>(window, "Capacity");
        train.units = new List<UITrainUnit>();
        for (int i = 1; i <= 3; i++)
        {
            UITrainUnit unit = Part<UITrainUnit>(window, "Unit " + i);
            unit.unitName = Part<Text>(unit.gameObject, "Name");
            unit.cost = Part<Text>(unit.gameObject, "Cost");
            unit.time = Part<Text>(unit.gameObject, "Time");
            unit.description = Part<Text>(unit.gameObject, "Description");
            unit.trainButton = Button(unit.gameObject, "Train", unit.Train);
            Label(unit.trainButton.gameObject, "train.train");
            train.units.Add(unit);
        }
        train.queue = new List<UIQueueUnit>();
        for (int i = 1; i <= 2; i++)
        {
            UIQueueUnit slot = QueueUnit(window, "Queued " + i);
            // The Dequeue button calls the DeQueue method of its own slot. The button itself is
            // not stored anywhere.
            Button(slot.gameObject, "Dequeue", slot.DeQueue);
            train.queue.Add(slot);
        }
        Label(Button(window, "Close", train.Hide).gameObject, "options.close");
    }

    static void BuildView(GameObject root)
    {
        GameObject view = View(root, GameView.Build);
        Label(view, "build.title");
        // These are the fifteen room types offered on the Build view, each of which gets one
        // button in this order.
        BuildingPiece.BuildingType[] types = {
            BuildingPiece.BuildingType.BUILDER, BuildingPiece.BuildingType.GOLD_GENERATOR, BuildingPiece.BuildingType.MANA_GENERATOR,
            BuildingPiece.BuildingType.GOLD_STORAGE, BuildingPiece.BuildingType.MANA_STORAGE, BuildingPiece.BuildingType.SLEEPING_QUARTERS,
            BuildingPiece.BuildingType.NEST, BuildingPiece.BuildingType.ARMORY, BuildingPiece.BuildingType.MAGE_ROOM, BuildingPiece.BuildingType.ALCHEMIST,
            BuildingPiece.BuildingType.WORKSHOP, BuildingPiece.BuildingType.ARCHERS_TOWER, BuildingPiece.BuildingType.FIRE_DEF,
            BuildingPiece.BuildingType.ICE_DEF, BuildingPiece.BuildingType.LIGHTNING_DEF };
        GameObject rooms = Child(view, "Room buttons", typeof(UIRoomButtons));
        for (int i = 0; i < types.Length; i++)
        {
            UIRoomButton button = Part<UIRoomButton>(rooms, types[i] + " button", typeof(Button), typeof(Image), typeof(Animator), typeof(CanvasGroup));
            // The buttons form a row at y = 300, spaced 80 apart. The first starts at x = -560,
            // and the fifteenth (i = 14) lands at -560 + 1120 = 560, so the row is centred on 0.
            button.transform.localPosition = new Vector3(-560 + i * 80, 300, 0);
            button.buildingType = types[i];
            // The listener is added to the Button that Part created along with the UIRoomButton,
            // so a click calls that room's DisplayRoomInfo.
            button.GetComponent<Button>().onClick.AddListener(button.DisplayRoomInfo);
            button.roomName = Part<Text>(button.gameObject, "Name");
            button.price = Part<Text>(button.gameObject, "Price");
            button.available = Part<Text>(button.gameObject, "Available");
            button.goldIcon = Part<Image>(button.gameObject, "Gold");
            button.manaIcon = Part<Image>(button.gameObject, "Mana");
        }

        UIRoomSpecsWindow specs = Part<UIRoomSpecsWindow>(view, "Buy panel", typeof(Animator));
        GameObject window = specs.gameObject;
        specs.roomName = Part<Text>(window, "Name");
        specs.roomDescription = Part<Text>(window, "Description");
        Label(window, "build.price");
        specs.roomPrice = Part<Text>(window, "Price");
        Label(window, "build.build_time");
        specs.roomTime = Part<Text>(window, "Time");
        specs.roomSprite = Part<Image>(window, "Sprite");
        Label(window, "build.available");
        specs.availableCount = Part<Text>(window, "Available");
        specs.goldIcon = Part<Image>(window, "Gold");
        specs.manaIcon = Part<Image>(window, "Mana");
        // No listener is given here, so the Buy button does nothing unless a script adds one.
        specs.buyButton = Button(window, "Buy");
        Label(specs.buyButton.gameObject, "build.buy");
        Label(Button(window, "Close", specs.Hide).gameObject, "build.cancel");

        GameObject validate = Button(view, "Validate button", () => view.GetComponent<UIGameView>().RequestGameViewByName("Validate")).gameObject;
        Label(validate, "build.validate");
        // The id "validate" matches the highlights given to FirstValidate and VerifyAgain in
        // TutorialPhases.
        validate.AddComponent<TutorialHighlightTarget>().id = "validate";
        // The Validate button is usable in four tutorial states: FirstValidate, ReturnToMain,
        // BuildNest and VerifyAgain.
        validate.AddComponent<TutorialButtonEnabler>().usableInStates = new List<State> { State.FirstValidate, State.ReturnToMain, State.BuildNest, State.VerifyAgain };
        Label(Button(view, "Back button", () => view.GetComponent<UIGameView>().RequestGameViewByName("Main")).gameObject, "build.cancel");
    }

    static void ValidateView(GameObject root)
    {
        // Both back buttons call ConfirmAndBackToBuild. Only the success one is stored in
        // successBackButton, and only the waiting label and progress image are stored besides it.
        GameObject view = View(root, GameView.Validate, typeof(Animator), typeof(UIValidate));
        UIValidate validate = view.GetComponent<UIValidate>();
        Label(view, "validate.title");
        validate.progressSlider = Part<Image>(view, "Progress");
        validate.waitingLabel = Label(view, "validate.waiting");
        Label(view, "validate.success");
        Label(Button(view, "Confirm", validate.ConfirmCastle).gameObject, "validate.confirm");
        validate.successBackButton = Button(view, "Back to build", validate.ConfirmAndBackToBuild);
        Label(validate.successBackButton.gameObject, "validate.back_to_build");
        Label(view, "validate.failure");
        Label(Button(view, "Back to build after failure", validate.ConfirmAndBackToBuild).gameObject, "validate.back_to_build");
    }

    static void SelectTargetView(GameObject root)
    {
        GameObject view = View(root, GameView.SelectTarget, typeof(Animator), typeof(UISelectTarget));
        UISelectTarget select = view.GetComponent<UISelectTarget>();
        Label(view, "select_target.title");
        // The PvE button passes the fixed target name "pve_tutorial", which is also the button's
        // object name.
        Label(Button(view, "pve_tutorial", () => select.SelectPVETarget("pve_tutorial")).gameObject, "select_target.pve");
        Label(Button(view, "Random opponent", select.SelectPVPTarget).gameObject, "select_target.pvp");
        Label(view, "select_target.no_ammo");
        Label(Button(view, "Back", () => select.RequestGameViewByName("Main")).gameObject, "select_target.back");
    }

    /// <summary>
    /// Each ammo button's own Button component calls its OnClick. Its label, count, sprite and
    /// selection images are children of the button.
    /// </summary>
    static UIAmmoButton AmmoButton(GameObject view, string name)
    {
        UIAmmoButton button = Part<UIAmmoButton>(view, name, typeof(Button), typeof(Image), typeof(Animator));
        button.GetComponent<Button>().onClick.AddListener(button.OnClick);
        button.label = Part<Text>(button.gameObject, "Label");
        button.count = Part<Text>(button.gameObject, "Count");
        button.sprite = Part<Image>(button.gameObject, "Sprite");
        button.selected = Part<Image>(button.gameObject, "Selected");
        return button;
    }

    static void AttackView(GameObject root)
    {
        GameObject view = View(root, GameView.Attack, typeof(Animator), typeof(UIAttack));
        UIAttack attack = view.GetComponent<UIAttack>();
        Label(view, "attack.time_left");
        attack.timeRemaining = Part<Text>(view, "Time remaining");
        // The Attack view has two ammo buttons and one troop button, kept in separate lists.
        attack.ammoButtons = new List<UIAmmoButton> { AmmoButton(view, "Ammo 1"), AmmoButton(view, "Ammo 2") };
        attack.troopButtons = new List<UIAmmoButton> { AmmoButton(view, "Troop 1") };
        Label(view, "attack.no_ammo");
        Label(Button(view, "Retreat", attack.Retreat).gameObject, "attack.retreat");
    }

    static void AttackResultsView(GameObject root)
    {
        GameObject view = View(root, GameView.AttackResults, typeof(Animator), typeof(UIAttackResults));
        UIAttackResults results = view.GetComponent<UIAttackResults>();
        results.resultLabel = Part<Text>(view, "Result");
        results.descriptionLabel = Part<Text>(view, "Description");
        Label(view, "attack_results.stars");
        results.victoryLootDialog = Child(view, "Victory loot");
        Label(results.victoryLootDialog, "attack_results.loot");
        results.coinCount = Part<Text>(results.victoryLootDialog, "Gold");
        results.manaCount = Part<Text>(results.victoryLootDialog, "Mana");
        results.lostLootDialog = Child(view, "Lost loot");
        // The two actions run in order on a click: TutorialContinue first, and then the request
        // for the Main view.
        Label(Button(view, "Continue", results.TutorialContinue, () => results.RequestGameViewByName("Main")).gameObject, "attack_results.continue");
    }

    static void ServerTrouble(GameObject root)
    {
        // The two server views are empty markers. The one UIOutOfSync panel is placed beside them
        // under root, not inside either view.
        View(root, GameView.ServerSyncError);
        View(root, GameView.ServerBlocks);
        UIOutOfSync panel = Part<UIOutOfSync>(root, "Server trouble");
        panel.title = Part<Text>(panel.gameObject, "Title");
        panel.description = Part<Text>(panel.gameObject, "Description");
        panel.timeRemaining = Part<Text>(panel.gameObject, "Time remaining");
        Label(Button(panel.gameObject, "Continue", panel.Continue).gameObject, "errors.continue");
    }

    static void CrystalPrompt(GameObject root)
    {
        // The gold and mana counts each sit under an Image object of their own, stored as
        // coinObject and manaObject. Use calls SpendCrystals and Cancel calls OnHideCrystalPrompt.
        UIPromptyCrystalUse prompt = Part<UIPromptyCrystalUse>(root, "Crystal prompt", typeof(Animator));
        GameObject window = prompt.gameObject;
        Label(window, "crystals.prompt.title");
        Label(window, "crystals.prompt.description");
        prompt.coinObject = Child(window, "Gold", typeof(Image));
        prompt.coinCount = Part<Text>(prompt.coinObject, "Count");
        prompt.manaObject = Child(window, "Mana", typeof(Image));
        prompt.manaCount = Part<Text>(prompt.manaObject, "Count");
        prompt.crystalCountText = Part<Text>(window, "Crystals");
        Label(Button(window, "Use", prompt.SpendCrystals).gameObject, "crystals.prompt.use");
        Label(Button(window, "Cancel", prompt.OnHideCrystalPrompt).gameObject, "crystals.prompt.cancel");
    }

    static void Dialog(GameObject root)
    {
        UIDialogWindow dialog = Part<UIDialogWindow>(root, "Dialog");
        dialog.window = Child(dialog.gameObject, "Window");
        dialog.text = Part<Text>(dialog.window, "Text");
        // This button, with its Label text, serves as the template the dialog is given. It is
        // built inside the window, which is then deactivated, so the template starts hidden along
        // with it.
        dialog.buttonTemplate = Button(dialog.window, "Button");
        Part<Text>(dialog.buttonTemplate.gameObject, "Label");
        dialog.window.SetActive(false);
    }

    static void Hud(GameObject root)
    {
        GameObject go = Child(root, "HUD");
        HudController hud = go.AddComponent<HudController>();
        hud.roomHudPrefab = Templates.RoomHud();
        hud.roomOutlinePrefab = Templates.RoomOutlineHud();
        hud.unitHudPrefab = Templates.UnitHud();
        // Only the defense HUD prefab comes from Host.Prefab, with a bare UIDefenseHud on it. The
        // other HUD prefabs come from Templates.
        hud.defenseHudPrefab = Host.Prefab("Defense hud", typeof(UIDefenseHud));
        hud.weakPointPrefab = Templates.WeakPointHud();
        hud.crystalHudPrefab = Templates.CrystalHud();
    }

    // States whose lines wait for their task to be done; the others go on with a tap.
    static readonly State[] taskStates = { State.GoldGeneratorIntroduction, State.BuildFirstRoom, State.ReturnToMain, State.WatchAttack, State.RevengeAttack,
        State.SelectAmmo, State.FireAtCastle, State.SelectWhelp, State.DeployTroops, State.FinishAttack, State.AttackResult, State.BuildNest,
        State.VerifyAgain, State.GoToTrain, State.TrainWhelps };

    // The dialog lines of each tutorial state, as the dictionary names them: "tutorial.<state in snake case>.<line>".
    static List<TutorialManager.TutorialPhase> TutorialPhases()
    {
        // Welcome gets two dialog lines, and every other state gets one.
        var lineCounts = new Dictionary<State, int> { { State.Welcome, 2 } };
        // These are the highlight ids, which match the TutorialHighlightTarget ids set on the
        // Build and Validate buttons. Only a phase's first line carries one.
        var highlights = new Dictionary<State, string> { { State.GoToBuild, "build" }, { State.GoToBuildAgain, "build" }, { State.FirstValidate, "validate" }, { State.VerifyAgain, "validate" } };
        var phases = new List<TutorialManager.TutorialPhase>();
        // One phase is added for each State value, in the order Enum.GetValues gives, which is the
        // order of the values' underlying numbers.
        foreach (State state in Enum.GetValues(typeof(State)))
        {
            var phase = new TutorialManager.TutorialPhase { tutorialState = state, lines = new List<TutorialManager.TutorialPhase.DialogLine>() };
            phases.Add(phase);
            // None and Done keep their phases, but those phases have empty line lists.
            if (state == State.None || state == State.Done)
                continue;
            // The regex puts an underscore before every capital letter that follows a lowercase
            // letter, and the result is then lowercased. For example, GoToBuild becomes
            // "tutorial.go_to_build.", and its first line key is "tutorial.go_to_build.1".
            string key = "tutorial." + System.Text.RegularExpressions.Regex.Replace(state.ToString(), "(?<=[a-z])([A-Z])", "_$1").ToLowerInvariant() + ".";
            // Any state missing from lineCounts falls back to one line.
            int count = lineCounts.TryGetValue(state, out int n) ? n : 1;
            // Because && binds tighter than ||, the Builder speaks for every state from
            // BuildFirstRoom to BuildFirstWalls by enum order, plus BuildNest. The EnemyLeader
            // speaks for EnemyAttacks and WatchAttack, and the Advisor speaks for all the rest.
            // tapToAdvance is false exactly for the states listed in taskStates.
            for (int line = 1; line <= count; line++)
                phase.lines.Add(new TutorialManager.TutorialPhase.DialogLine {
                    textKey = key + line,
                    character = state == State.EnemyAttacks || state == State.WatchAttack ? TutorialDialogController.TutorialCharacter.EnemyLeader
                        : state >= State.BuildFirstRoom && state <= State.BuildFirstWalls || state == State.BuildNest ? TutorialDialogController.TutorialCharacter.Builder
                        : TutorialDialogController.TutorialCharacter.Advisor,
                    blockInteraction = true,
                    tapToAdvance = Array.IndexOf(taskStates, state) < 0,
                    highlightOnStart = line == 1 && highlights.ContainsKey(state) ? highlights[state] : string.Empty });
        }
        return phases;
    }

    static void Tutorial(GameObject root)
    {
        // A click anywhere on the dialog's own Button calls Continue. The label, blocker and tap
        // hint are children of the dialog.
        TutorialDialogController dialog = Part<TutorialDialogController>(root, "Tutorial dialog", typeof(RectTransform), typeof(Animator), typeof(Button), typeof(Image));
        dialog.GetComponent<Button>().onClick.AddListener(dialog.Continue);
        dialog.dialogLabel = Part<Text>(dialog.gameObject, "Label");
        dialog.interactionBlocker = Part<Image>(dialog.gameObject, "Blocker");
        dialog.tapToContinue = Child(dialog.gameObject, "Tap to continue");
        dialog.characters = new List<GameObject>();
        // There is one character object for each TutorialCharacter value, added in enum order and
        // named after that value.
        foreach (TutorialDialogController.TutorialCharacter character in Enum.GetValues(typeof(TutorialDialogController.TutorialCharacter)))
            dialog.characters.Add(Child(dialog.gameObject, character.ToString(), typeof(Animator)));
        TutorialHighlighter highlighter = Part<TutorialHighlighter>(root, "Tutorial highlighter");
        highlighter.highlighter = Child(highlighter.gameObject, "Highlight", typeof(Image));
    }

    // ---- The castle scenes ----

    /// <summary>The castle objects the Main, Build, Validate and Attack scenes hold, under the scene's view controller.</summary>
    static ConstructionSingleton Castle(Type gui, Mode mode)
    {
        // The scene's view controller is created first, in the given mode, and every castle scene
        // is built on top of this same set of objects.
        Gui(gui, mode);
        var camera = new GameObject("Main camera", typeof(Camera), typeof(PinchZoom));
        // The camera is tagged MainCamera and placed at z = -10, in front of the castle, which
        // sits at z = 0.
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 0, -10);
        camera.GetComponent<Camera>().orthographic = true;
        camera.GetComponent<Camera>().orthographicSize = 10;
        // The tilt curve goes from (0, 0) to (1, 1), so with linear keys an input of 0.5 maps to
        // 0.5.
        Part<AccelerationPanning>(camera, "Tilt").horizontalScale = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        new GameObject("Save game", typeof(SaveGameStateManager));
        // The ground is kinematic and very wide, 200 by 0.1, with its top surface close to y = -4.
        var ground = new GameObject("Ground", typeof(GroundPiece), typeof(Rigidbody2D), typeof(BoxCollider2D));
        ground.layer = LayerMask.NameToLayer("Ground");
        ground.transform.position = new Vector3(0, -4, 0);
        ground.GetComponent<GroundPiece>().id = "ground";
        ground.GetComponent<Rigidbody2D>().isKinematic = true;
        ground.GetComponent<BoxCollider2D>().size = new Vector2(200, 0.1f);
        TogglePhysics physics = new GameObject("Physics", typeof(TogglePhysics)).GetComponent<TogglePhysics>();
        // Physics starts on only in Validate and Attack, and connection points are shown only in
        // Build. The Main scene gets neither.
        physics.defaultPhysicsEnabled = mode == Mode.VALIDATE || mode == Mode.ATTACK;
        physics.showConnectionPoints = mode == Mode.BUILD;
        new GameObject("Resources", typeof(ResourceManager));
        new GameObject("Inventory", typeof(ConstructionInventory));
        new GameObject("Upgrades", typeof(UpgradeManager));
        var construction = new GameObject("Construction", typeof(ConstructionSingleton)).GetComponent<ConstructionSingleton>();
        construction.transform.position = new Vector3(0, 0.5f, 0);   // where the game puts the castle back after the tutorial lifts it out of sight
        // SetParent without a second argument keeps the world position, so the ground stays at y =
        // -4 in the world and sits at local y = -4.5 under the castle.
        ground.transform.SetParent(construction.transform);   // the rooms stand on it: it moves with the castle
        // The castle is filled only after the ground is under it. The castle object is returned,
        // though BuildMain and the other callers do not keep it.
        Templates.Fill(construction);
        return construction;
    }

    static void BuildMain()
    {
        Castle(typeof(MainGUIView), Mode.MAIN);
        // Only the Main scene gets the crystal lottery, which is given the crystal bunch template.
        new GameObject("Crystal lottery", typeof(CrystalLottery)).GetComponent<CrystalLottery>().crystalPrefab = Templates.CrystalBunch();
    }

    static void BuildBuild()
    {
        Castle(typeof(BuildGUIView), Mode.BUILD);
        // The grid is a 400 by 400 collider on the Grid layer, which has to be named by AddAll
        // before this runs.
        var grid = new GameObject("Grid", typeof(BoxCollider2D));
        grid.layer = LayerMask.NameToLayer("Grid");
        grid.GetComponent<BoxCollider2D>().size = new Vector2(400, 400);
        // This finds the BuildGUIView that Castle created just above, so the call must come after
        // Castle. The material buttons bind to that view's SelectWood and SelectStone.
        BuildGUIView gui = UnityEngine.Object.FindObjectOfType<BuildGUIView>();
        GameObject materials = new GameObject("Materials");
        Part<Text>(Button(materials, "Wood", gui.SelectWood).gameObject, "Label").text = "Wood";   // the Build scene loads after the language is set
        Part<Text>(Button(materials, "Stone", gui.SelectStone).gameObject, "Label").text = "Stone";
        WallRangeIndicator range = new GameObject("Wall range", typeof(WallRangeIndicator)).GetComponent<WallRangeIndicator>();
        range.woodRoot = Child(range.gameObject, "Wood range");
        range.stoneRoot = Child(range.gameObject, "Stone range");
        range.target = Child(range.gameObject, "Target");
        // Two placement markers are made, one for a room at (-4, 2) and one for the nest at (-4,
        // 7). Each has a single arrow child.
        foreach (bool nest in new[] { false, true })
        {
            var placement = new GameObject(nest ? "Tutorial nest placement" : "Tutorial room placement", typeof(SpriteRenderer), typeof(TutorialRoomPlacement));
            placement.transform.position = nest ? new Vector3(-4, 7, 0) : new Vector3(-4, 2, 0);
            placement.GetComponent<TutorialRoomPlacement>().nest = nest;
            placement.GetComponent<TutorialRoomPlacement>().arrows = new List<GameObject> { Child(placement, "Arrow") };
        }
    }

    static void BuildValidate()
    {
        Castle(typeof(GUIViewController), Mode.VALIDATE);
        ConstructionValidator validator = new GameObject("Validator", typeof(ConstructionValidator)).GetComponent<ConstructionValidator>();
        // The validator allows errors of 0.5 in position and 10 in rotation and waits for 2
        // seconds. Its time-scale curve holds 1 at both keys, so the time scale stays 1 across
        // that span.
        validator.posErrorAllowed = 0.5f;
        validator.rotErrorAllowed = 10;
        validator.secondsToWait = 2;
        validator.timeScaleForValidation = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
    }

    /// <summary>
    /// Both launchers get the same setup. Each starts at (-20, 20) with five guide points, uses
    /// forces from 5 to 20, and aims between -10 and 80.
    /// </summary>
    static AerialLauncher Launcher(string name, AerialLauncher.ControlStyle style)
    {
        var go = new GameObject(name, typeof(AerialLauncher));
        go.transform.position = new Vector3(-20, 20, 0);
        AerialLauncher launcher = go.GetComponent<AerialLauncher>();
        launcher.controlStyle = style;
        launcher.launchPosition = Child(go, "Launch position").transform;
        launcher.dragTransform = Child(go, "Drag").transform;
        launcher.cameraPanAnchor = Child(go, "Camera anchor").transform;
        launcher.guides = new List<Transform>();
        for (int i = 1; i <= 5; i++)
            launcher.guides.Add(Child(go, "Guide " + i).transform);
        launcher.startSpeed = 1;
        launcher.minForce = 5;
        launcher.maxForce = 20;
        launcher.minimumAimingAngle = -10;
        launcher.maximumAimingAngle = 80;
        return launcher;
    }

    static void BuildAttack()
    {
        Castle(typeof(AttackGUIView), Mode.ATTACK);
        // The battle lasts 180 seconds. There are three ammo kinds, each with a capacity of 10,
        // and only the whelp entry has useLauncher set to false.
        new GameObject("Attack manager", typeof(AttackManager)).GetComponent<AttackManager>().battleLastsSeconds = 180;
        var inventory = new GameObject("Attack inventory", typeof(AttackInventory)).GetComponent<AttackInventory>();
        inventory.ammoConfigs = new List<AttackInventory.AmmoConfig> {
            new AttackInventory.AmmoConfig { type = AerialLauncher.AmmoType.WHELP, ammoPrefab = Templates.Whelp(), capacity = 10, useLauncher = false },
            new AttackInventory.AmmoConfig { type = AerialLauncher.AmmoType.AMMO_STONE, ammoPrefab = Templates.Stone(), capacity = 10, useLauncher = true },
            new AttackInventory.AmmoConfig { type = AerialLauncher.AmmoType.AMMO_FIRE_BALL, ammoPrefab = Templates.FireBallAmmo(), capacity = 10, useLauncher = true } };
        // The Flick launcher throws ammo, and the Drop one releases troops. Both share the one
        // touch surface created below.
        AerialLauncher launcher = Launcher("Launcher", AerialLauncher.ControlStyle.Flick);
        AerialLauncher dropper = Launcher("Dropper", AerialLauncher.ControlStyle.Drop);
        // The surface the player touches: a tap drops the selected troop, a drag flings the selected ammo.
        EventTrigger surface = new GameObject("Attack surface", typeof(EventTrigger)).GetComponent<EventTrigger>();
        // A click goes to the dropper, while the three drag events go to the launcher. Each event
        // type gets its own Entry in the trigger list.
        var calls = new Dictionary<EventTriggerType, UnityAction<BaseEventData>> {
            { EventTriggerType.PointerClick, dropper.Tap }, { EventTriggerType.BeginDrag, launcher.BeginDrag },
            { EventTriggerType.Drag, launcher.Drag }, { EventTriggerType.EndDrag, launcher.EndDrag } };
        foreach (KeyValuePair<EventTriggerType, UnityAction<BaseEventData>> call in calls)
        {
            var entry = new EventTrigger.Entry { eventID = call.Key };
            entry.callback.AddListener(call.Value);
            surface.triggers.Add(entry);
        }
        // The attack tutorial object is created last, after the manager, inventory, launchers and
        // touch surface already exist.
        new GameObject("Attack tutorial", typeof(AttackTutorial));
    }
}
