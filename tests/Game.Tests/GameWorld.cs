// A fresh world for each test: the stand-in's scene emptied, the game's static state put back as at
// start, its own data folder, and the game-server stand-in started anew in this process.
extern alias server;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameWorld : IDisposable
{
    static readonly int port = PointGameAtServer();
    protected readonly string dataFolder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

    protected GameWorld()
    {
        server::GameServerStandIn.GameServerHost.Stop();
        server::GameServerStandIn.GameServerHost.Start(port);
        Application.persistentDataPath = dataFolder;
        Restart();
    }

    /// <summary>As a new start of the program: an empty world and the game's static state as at start, with the same data folder.</summary>
    protected static void Restart()
    {
        Host.Reset();
        ResetGameStatics();
        Scenes.AddAll();
    }

    public void Dispose()
    {
        Host.Reset();
        server::GameServerStandIn.GameServerHost.Stop();
        if (Directory.Exists(dataFolder))
            Directory.Delete(dataFolder, true);
    }

    protected static server::GameServerStandIn.GameServer Server { get { return server::GameServerStandIn.GameServerHost.Current; } }

    // A free loopback port for the server stand-in; the game's address settings point at it before the game reads them.
    static int PointGameAtServer()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int free = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Environment.SetEnvironmentVariable("GAME_SERVER_ADDRESS", "http://127.0.0.1:" + free);
        Environment.SetEnvironmentVariable("PINKERTON_LOGGING_ADDRESS", "http://127.0.0.1:" + free);
        return free;
    }

    // The game keeps static state; each test starts from the values the game starts with.
    static readonly List<KeyValuePair<FieldInfo, object>> initialStatics = SnapshotGameStatics();

    static List<KeyValuePair<FieldInfo, object>> SnapshotGameStatics()
    {
        var snapshot = new List<KeyValuePair<FieldInfo, object>>();
        foreach (Type type in typeof(GameViewBehaviour).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
        {
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (!field.IsLiteral && !field.IsInitOnly)
                    snapshot.Add(new KeyValuePair<FieldInfo, object>(field, Fresh(field.GetValue(null))));
        }
        return snapshot;
    }

    // Collections come back as new copies, so that what a test adds stays in that test.
    static object Fresh(object value)
    {
        if (value is IDictionary dictionary)
        {
            var copy = (IDictionary)Activator.CreateInstance(value.GetType());
            foreach (DictionaryEntry entry in dictionary)
                copy.Add(entry.Key, entry.Value);
            return copy;
        }
        if (value is IList list && !(value is Array))
        {
            var copy = (IList)Activator.CreateInstance(value.GetType());
            foreach (object item in list)
                copy.Add(item);
            return copy;
        }
        return value;
    }

    static void ResetGameStatics()
    {
        foreach (KeyValuePair<FieldInfo, object> initial in initialStatics)
            initial.Key.SetValue(null, Fresh(initial.Value));
    }

    protected static GameViewController.GameView View { get { return GameViewBehaviour.currentGameView; } }

    protected static bool RunUntil(Func<bool> condition, float seconds = 60) { return Host.RunUntil(condition, seconds); }

    protected static bool CastleShown()
    {
        return View == GameViewController.GameView.Main && ConstructionSingleton.GetSingleton() != null
            && ConstructionSingleton.GetSingleton().GetComponentsInChildren<BuildingPiece>().Length > 0;
    }

    /// <summary>Saved data as the game stores it.</summary>
    protected static string Xml<T>(T data)
    {
        var stream = new System.IO.MemoryStream();
        new System.Xml.Serialization.XmlSerializer(typeof(T)).Serialize(stream, data);
        return System.Text.Encoding.UTF8.GetString(stream.ToArray());
    }

    protected static int Gold { get { return ResourceManager.GetSingleton().GetAmount(ResourceManager.ResourceType.GOLD); } }

    /// <summary>The UI scene's root.</summary>
    protected static Transform UI { get { return Find<UITester>().transform; } }

    protected static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

    /// <summary>Taps the button, as the event system delivers a click.</summary>
    protected static void Click(Button button)
    {
        ExecuteEvents.Execute<IPointerClickHandler>(button.gameObject, new PointerEventData(EventSystem.current), (h, d) => h.OnPointerClick((PointerEventData)d));
    }

    /// <summary>Taps the button of that name under the object.</summary>
    protected static void Click(Component under, string name)
    {
        Click(under.GetComponentsInChildren<Button>(true).First(b => b.name == name));
    }

    protected static bool Showing(Component window) { return window.GetComponent<Animator>().GetBool("showing"); }

    /// <summary>The pointer goes down over an object the event system hits (a piece of UI or a collider), or is let go.</summary>
    protected static void PressPointer()
    {
        Input.PressMouse();
        EventSystem.current.pointerOverGameObject = true;
    }

    protected static void ReleasePointer()
    {
        Input.ReleaseMouse();
        EventSystem.current.pointerOverGameObject = false;
    }

    /// <summary>Presses and releases the pointer on the world object, as the event system delivers it; a drag moves the pointer on the way.</summary>
    protected static void Tap(GameObject target, float drag = 0)
    {
        Input.SetMouse(Camera.main.WorldToScreenPoint(target.transform.position));
        var data = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
        PressPointer();
        ExecuteEvents.Execute<IPointerDownHandler>(target, data, (h, d) => h.OnPointerDown((PointerEventData)d));
        Host.Frame();
        for (int step = 0; step < 2; step++)
        {
            Input.SetMouse(Input.mousePosition + new Vector3(drag / 2, 0, 0));
            Host.Frame();
        }
        ReleasePointer();
        ExecuteEvents.Execute<IPointerUpHandler>(target, data, (h, d) => h.OnPointerUp((PointerEventData)d));
        Host.RunFor(0.5f);
    }

    /// <summary>The player touches the object at the screen point and lets go there, as the event system delivers it: a click.</summary>
    protected static void TapAt(GameObject target, Vector3 screen)
    {
        Input.SetMouse(screen);
        ExecuteEvents.Execute<IPointerClickHandler>(target, new PointerEventData(EventSystem.current) { position = screen }, (h, d) => h.OnPointerClick((PointerEventData)d));
    }

    /// <summary>The player touches the object at the screen point, drags through the others and lets go, as the event system delivers it.</summary>
    protected static void DragOn(GameObject target, Vector3 start, params Vector3[] path) { DragOn(target, null, start, path); }

    /// <summary>As DragOn; whileHeld runs before the pointer is let go.</summary>
    protected static void DragOn(GameObject target, Action whileHeld, Vector3 start, params Vector3[] path)
    {
        var data = new PointerEventData(EventSystem.current) { position = start };
        Input.SetMouse(start);
        PressPointer();
        Host.Frame();
        ExecuteEvents.Execute<IBeginDragHandler>(target, data, (h, d) => h.OnBeginDrag((PointerEventData)d));
        foreach (Vector3 point in path)
        {
            data.position = point;
            Input.SetMouse(point);
            ExecuteEvents.Execute<IDragHandler>(target, data, (h, d) => h.OnDrag((PointerEventData)d));
            Host.Frame();
        }
        whileHeld?.Invoke();
        ReleasePointer();
        ExecuteEvents.Execute<IEndDragHandler>(target, data, (h, d) => h.OnEndDrag((PointerEventData)d));
    }

    /// <summary>What the program prints on the error stream while the action runs (handlers' exceptions go there).</summary>
    protected static string ErrorsDuring(Action action)
    {
        TextWriter stderr = Console.Error;
        var errors = new StringWriter();
        Console.SetError(errors);
        try { action(); }
        finally { Console.SetError(stderr); }
        return errors.ToString();
    }

    /// <summary>The Attack scene's surface the player touches to drop troops and fling ammo.</summary>
    protected static GameObject AttackSurface { get { return GameObject.Find("Attack surface"); } }

    /// <summary>A returning player past the tutorial (whose first dialog lifts the castle out of sight): the tutorial is saved as done and the program starts anew.</summary>
    protected static void FinishTutorialAndRestart()
    {
        NetworkManager.GetSingleton().SaveTutorialProgress(TutorialManager.TutorialState.Done);
        Host.RunFor(0.5f);
        Restart();
    }

    /// <summary>Starts the game from the first scene, registers the name on the Register view and reaches Main.</summary>
    protected static void StartAndRegister(string name)
    {
        Application.LoadLevel(Scenes.First);
        Assert.True(RunUntil(() => View == GameViewController.GameView.Register));
        Scenes.register.OnUserNameChanged(name);
        Click(Scenes.register.registerButton);
        Assert.True(RunUntil(CastleShown));
    }

    /// <summary>A registered player past the tutorial, started anew and logged in to Main.</summary>
    protected static void StartPastTutorial(string name)
    {
        StartAndRegister(name);
        FinishTutorialAndRestart();
        Application.LoadLevel(Scenes.First);
        Assert.True(RunUntil(CastleShown));
    }
}
