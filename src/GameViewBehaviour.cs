/*
 * Base class for view components that doubles as a static registry. In Awake, each instance
 * records itself and its GameObject under every interface its type implements, and OnDestroy
 * removes those entries. The broadcast helpers read this registry to call every registered handler
 * of an interface; dialogs, view transitions, language changes and world sounds are all sent this
 * way. Shared controllers sit in static fields, and the view controller, data object and language
 * controller each fill theirs in their own Awake. The class also holds helpers for time
 * formatting, delayed actions, UI anchoring and label colours.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GameViewBehaviour : MonoBehaviour {
    public static GameViewController.GameView currentGameView = GameViewController.GameView.None;

    protected static GameViewController gameViewController;
    protected static GameViewData gameViewData;
    protected static LanguageController languageController;
    protected static UICameraController uiCamera;
    /// <summary>
    /// Created lazily in Awake. It runs parallel to eventHandlerInterfaces: both are keyed by
    /// interface type, one listing GameObjects and the other listing component instances.
    /// </summary>
    static Dictionary<System.Type, List<GameObject>> eventHandlerGameObjects;
    static Dictionary<System.Type, System.Collections.IList> eventHandlerInterfaces = new Dictionary<System.Type, System.Collections.IList>();

    System.Type[] interfaces;
    protected Animator animator;
    protected virtual void Awake() {
        System.Type myType = this.GetType();
        // GetInterfaces also returns interfaces inherited through base classes, so the component
        // is registered under each of them.
        interfaces = myType.GetInterfaces();
        if (eventHandlerGameObjects == null)
            eventHandlerGameObjects = new Dictionary<System.Type, List<GameObject>>();
        foreach (System.Type derivedInterface in interfaces) {
            // Both dictionaries get a key at the same moment, so checking one of them keeps the
            // two in step.
            if (!eventHandlerGameObjects.ContainsKey(derivedInterface)) {
                eventHandlerGameObjects.Add(derivedInterface, new List<GameObject>());
                eventHandlerInterfaces.Add(derivedInterface, new System.Collections.ArrayList());
            }

            // These checks keep each GameObject and each component at most once per interface.
            if (!eventHandlerGameObjects[derivedInterface].Contains(gameObject))
                eventHandlerGameObjects[derivedInterface].Add(gameObject);

            if (!eventHandlerInterfaces[derivedInterface].Contains(this))
                eventHandlerInterfaces[derivedInterface].Add(this);
        }
        animator = GetComponent<Animator>();
    }

    void OnEnable() {
        if (animator == null)
            animator = GetComponent<Animator>();
    }

    protected virtual void OnDestroy() {
        // Skips cleanup for an instance whose Awake never ran. Setting interfaces to null at the
        // end also makes a repeated call do nothing.
        if (interfaces == null)
            return;

        foreach (System.Type derivedInterface in interfaces) {
            eventHandlerGameObjects[derivedInterface].Remove(gameObject);
            eventHandlerInterfaces[derivedInterface].Remove(this);
        }

        interfaces = null;
    }

    /// <summary>
    /// If no controller has registered yet, the view is stored in loadThisWhenYouCan for the
    /// controller's Start to request, and the call returns false.
    /// </summary>
    public bool RequestGameView(GameViewController.GameView newGameView, GameViewController.GameViewChangeSource source) {
        if (gameViewController == null) {
            GameViewController.loadThisWhenYouCan = newGameView;
            return false;
        }
        return gameViewController.RequestView(newGameView, source);
    }

    public void RequestGameViewByName(string newGameView) {
        // Parses the name ignoring case, so "main" gives GameView.Main. Enum.Parse throws on a
        // name that is not in the enum.
        gameViewController.RequestGameView((GameViewController.GameView)System.Enum.Parse(typeof(GameViewController.GameView), newGameView, true), GameViewController.GameViewChangeSource.UI);
    }

    /// <summary>
    /// Returns a copy, so handlers that register or unregister during a broadcast do not change the
    /// list being walked.
    /// </summary>
    public static System.Collections.IList GetAllInterfaces(System.Type type) {
        System.Collections.ArrayList returnSet = new System.Collections.ArrayList();
        if (eventHandlerGameObjects.ContainsKey(type)) {
            returnSet.AddRange(eventHandlerInterfaces[type]);
        }
        return returnSet;
    }

    public static List<GameObject> GetAllGameObjectsWithInterface(System.Type type) {
        List<GameObject> returnSet = new List<GameObject>();
        if (eventHandlerGameObjects.ContainsKey(type)) {
            returnSet.AddRange(eventHandlerGameObjects[type]);
        }
        return returnSet;
    }

    public static List<GameObject> GetAllGameObjectsWithInterface<T>() {
        List<GameObject> returnSet = new List<GameObject>();
        if (eventHandlerGameObjects.ContainsKey(typeof(T))) {
            returnSet.AddRange(eventHandlerGameObjects[typeof(T)]);
        }
        return returnSet;
    }

    /// <summary>
    /// Casts each registered component to T and calls functor on it in registration order; the bool
    /// argument is always true.
    /// </summary>
    public static void BroadcastToAllGameObjectsWithInterface<T>(Action<T, bool> functor) where T : IEventSystemHandler {
        System.Collections.IList objects = GetAllInterfaces(typeof(T));
        for (int i = 0; i < objects.Count; ++i) {
            T handler = (T)objects[i];
            functor(handler, true);
        }
    }
    public static void BroadcastToAllGameObjectsWithInterface<T>(Action<T> functor) where T : IEventSystemHandler {
        BroadcastToAllGameObjectsWithInterface<T>((x, y) => functor(x));
    }
    /// <summary>
    /// Runs ExecuteEvents on root and then, recursively and depth first, on every descendant,
    /// whether or not it is registered.
    /// </summary>
    public static void BroadcastToHierarchy<T>(GameObject root, ExecuteEvents.EventFunction<T> functor) where T : IEventSystemHandler {
        ExecuteEvents.Execute<T>(root, null, functor);

        foreach (Transform subTransform in root.transform) {
            BroadcastToHierarchy<T>(subTransform.gameObject, functor);
        }
    }

    /// <summary>
    /// Incremented before each dialog is shown, so the first dialog gets ID 1. The ID returned is
    /// the one HideDialogWindow expects.
    /// </summary>
    static int dialogWindowRunningIndex = 0;

    public class DialogButton {
        public delegate void OnButtonPressed();

        public string label;
        public OnButtonPressed onButtonPressed;
        public bool defaultAnswer;

        public DialogButton(string label, OnButtonPressed onButtonPressed, bool defaultAnswer) {
            this.label = label;
            this.onButtonPressed = onButtonPressed;
            this.defaultAnswer = defaultAnswer;
        }
    }

    public static int ShowDialogWindow(string text, List<DialogButton> buttons, bool cancellable, System.Action<string> callback = null) {
        dialogWindowRunningIndex++;
        BroadcastToAllGameObjectsWithInterface<IDialogWindowHandler>(
            (x, y) => {
                x.OnDialogWindowShown(dialogWindowRunningIndex, text, buttons, cancellable, callback);
            }
        );
        return dialogWindowRunningIndex;
    }

    public static void HideDialogWindow(int windowID) {
        BroadcastToAllGameObjectsWithInterface<IDialogWindowHandler>(
            (x, y) => {
                x.OnDialogWindowHidden(windowID);
            }
        );
    }

    /// <summary>
    /// Returns the key itself when no language controller has registered.
    /// </summary>
    public static string GetLocalizedText(string fieldKey) {
        if (languageController == null) {
            Debug.LogWarning("No language controller!");
            return fieldKey;
        }
        return languageController.GetText(fieldKey);
    }

    public static void AnchorUIElementToWorldSpace(Transform uiTransform, Transform worldTransform,
        float rangeMinimum = 0, float rangeMaximum = float.PositiveInfinity,
        float scaleMinimum = 1, float scaleMaximum = 1) {
        // Projects the world position through Camera.main into viewport space and back out through
        // the UI camera. The z value is then set to 0 in both world and local space.
        Vector3 vec = uiCamera.cam.ViewportToWorldPoint(Camera.main.WorldToViewportPoint(worldTransform.position));
        vec.z = 0;
        uiTransform.position = vec;
        uiTransform.localPosition = new Vector3(uiTransform.localPosition.x, uiTransform.localPosition.y, 0);

        // Range is four times orthographicSize for an orthographic main camera, otherwise the
        // camera's distance along z. Scale runs from scaleMaximum at rangeMinimum down to
        // scaleMinimum at rangeMaximum. Example: orthographicSize 5 gives a range of 20; with a
        // range span of 10..30 and scales 2..1, InverseLerp gives 0.5 and the scale is 1.5.
        float range = Camera.main.orthographic ? Camera.main.orthographicSize * 4 : Mathf.Abs(Camera.main.transform.position.z);
        uiTransform.localScale = Vector3.one * Mathf.Lerp(scaleMaximum, scaleMinimum, Mathf.InverseLerp(rangeMinimum, rangeMaximum, range));
    }

    /// <summary>
    /// Shows the largest unit and, below a day, the next unit when it is non-zero. Examples: 90061
    /// gives "1d", 3720 gives "1h 2m", 3600 gives "1h" once the trailing space is trimmed, and 45
    /// gives "45s".
    /// </summary>
    public static string FormatTime(int seconds, bool addAgo = false) {

        var ret = string.Empty;

        if (seconds >= 24 * 3600) {
            ret = ret + seconds / (24 * 3600) + "d";
        }
        else if (seconds >= 3600) {
            ret = ret + seconds / 3600 + "h " + ((seconds % 3600) / 60 > 0 ? ((seconds % 3600) / 60) + "m" : string.Empty);
        }
        else if (seconds >= 60) {
            ret = ret + seconds / 60 + "m " + ((seconds % 60) > 0 ? ((seconds % 60) + "s") : string.Empty);
        }
        else {
            ret = ret + seconds + "s";
        }

        ret = ret.TrimEnd(' ');

        // With addAgo, anything under 10 seconds becomes the localized "just now" text; longer
        // times get the localized "ago" suffix.
        if (addAgo) {
            if (seconds < 10)
                return GameViewBehaviour.GetLocalizedText("time.just_now");
            else
                return ret + " " + GameViewBehaviour.GetLocalizedText("time.ago");
        }
        else {
            return ret;
        }
    }

    /// <summary>
    /// The coroutine runs on this component, so the action does not run if the GameObject is
    /// deactivated or destroyed before the delay ends.
    /// </summary>
    protected void DelayThenDo(float seconds, System.Action action) {
        StartCoroutine(HaltThenDo(seconds, action));
    }


    IEnumerator HaltThenDo(float seconds, System.Action action) {
        yield return new WaitForSeconds(seconds);
        action();
    }



    /// <summary>
    /// Sets the text colour and, only if the label has an Outline, the outline colour; DyeToMana
    /// works the same way with blue tones.
    /// </summary>
    public static void DyeToGold(Text label) {
        label.color = new Color32(247, 194, 72, 255);
        Outline outline = label.gameObject.GetComponent<Outline>();
        if (outline != null) {
            outline.effectColor = new Color32(109, 8, 1, 255);
        }
    }

    public static void DyeToMana(Text label) {
        label.color = new Color32(34, 145, 255, 255);
        Outline outline = label.gameObject.GetComponent<Outline>();
        if (outline != null) {
            outline.effectColor = new Color32(5, 17, 54, 255);
        }
    }

    public static void PlayWorldSoundEvent(string key, Vector3 position, float volume = 1) {
        BroadcastToAllGameObjectsWithInterface<IPlaySoundHandler>(
            (x, y) => {
                x.OnPlayWorldSoundEvent(key, position, volume);
            }
        );
    }
}
