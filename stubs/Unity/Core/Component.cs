// Stand-in for the Unity engine: Component, Behaviour, MonoBehaviour with coroutines and Invoke (not the engine).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectValue;
        internal bool awoken, enableCalled, started;

        public GameObject gameObject { get { return gameObjectValue; } }
        public Transform transform { get { return gameObjectValue.transform; } }
        public string tag { get { return gameObjectValue.tag; } set { gameObjectValue.tag = value; } }
        internal override string GetName() { return gameObjectValue != null ? gameObjectValue.name : base.GetName(); }
        internal override void SetName(string value) { if (gameObjectValue != null) gameObjectValue.name = value; else base.SetName(value); }

        public bool CompareTag(string tag) { return gameObjectValue.CompareTag(tag); }
        public T GetComponent<T>() { return gameObjectValue.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObjectValue.GetComponent(type); }
        public Component GetComponent(string type) { return gameObjectValue.GetComponent(type); }
        public T[] GetComponents<T>() { return gameObjectValue.GetComponents<T>(); }
        public Component[] GetComponents(Type type) { return gameObjectValue.GetComponents(type); }
        public void GetComponents<T>(List<T> results) { gameObjectValue.GetComponents(results); }
        public T GetComponentInChildren<T>() { return gameObjectValue.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return gameObjectValue.GetComponentInChildren<T>(includeInactive); }
        public Component GetComponentInChildren(Type type) { return gameObjectValue.GetComponentInChildren(type); }
        public T[] GetComponentsInChildren<T>() { return gameObjectValue.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObjectValue.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { gameObjectValue.GetComponentsInChildren(includeInactive, results); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return gameObjectValue.GetComponentsInChildren(type, includeInactive); }
        public T GetComponentInParent<T>() { return gameObjectValue.GetComponentInParent<T>(); }
        public Component GetComponentInParent(Type type) { return gameObjectValue.GetComponentInParent(type); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return gameObjectValue.GetComponentsInParent<T>(includeInactive); }
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObjectValue.SendMessage(methodName, value, options); }
        public void SendMessage(string methodName, SendMessageOptions options) { gameObjectValue.SendMessage(methodName, null, options); }
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObjectValue.SendMessageUpwards(methodName, value, options); }
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObjectValue.BroadcastMessage(methodName, parameter, options); }
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (value == enabledValue)
                    return;
                enabledValue = value;
                if (awoken && gameObjectValue.inScene && gameObjectValue.activeInHierarchy)
                    World.SetEnabledState(this, value);
            }
        }
        public bool isActiveAndEnabled { get { return enabledValue && gameObjectValue.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal readonly List<KeyValuePair<string, float>> invokes = new List<KeyValuePair<string, float>>();
        public bool useGUILayout { get; set; } = true;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObjectValue.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            World.coroutines.Add(co);
            co.Advance();
            return co;
        }
        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var method = World.FindMethod(GetType(), methodName);
            return StartCoroutine((IEnumerator)method.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { value }));
        }
        public void StopCoroutine(Coroutine routine) { routine?.Stop(); }
        public void StopCoroutine(IEnumerator routine) { coroutines.Find(c => c.routine == routine)?.Stop(); }
        public void StopCoroutine(string methodName) { foreach (Coroutine c in coroutines.ToArray()) if (c.methodName == methodName) c.Stop(); }
        public void StopAllCoroutines() { foreach (Coroutine c in coroutines.ToArray()) c.Stop(); }

        public void Invoke(string methodName, float time) { invokes.Add(new KeyValuePair<string, float>(methodName, Time.time + time)); }
        public void CancelInvoke() { invokes.Clear(); }
        public void CancelInvoke(string methodName) { invokes.RemoveAll(i => i.Key == methodName); }
        public bool IsInvoking(string methodName) { return invokes.Exists(i => i.Key == methodName); }
        public bool IsInvoking() { return invokes.Count > 0; }

        public static void print(object message) { Debug.Log(message); }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly string methodName;
        internal bool finished;
        internal object waitingOn;
        internal float resumeAt;
        internal int steppedFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            string typeName = routine.GetType().Name;
            methodName = typeName.StartsWith("<") ? typeName.Substring(1, typeName.IndexOf('>') - 1) : typeName;
        }

        internal void Stop()
        {
            finished = true;
            owner.coroutines.Remove(this);
        }

        internal bool Ready(bool endOfFrame)
        {
            object wait = waitingOn;
            if (wait is WaitForEndOfFrame)
                return endOfFrame;
            if (endOfFrame || steppedFrame == Time.frameCount)
                return false;
            if (wait is WaitForSeconds)
                return Time.time >= resumeAt;
            if (wait is WWW www)
                return www.isDone;
            if (wait is Coroutine inner)
                return inner.finished;
            if (wait is CustomYieldInstruction custom)
                return !custom.keepWaiting;
            return true;
        }

        internal void Advance()
        {
            steppedFrame = Time.frameCount;
            bool more;
            try
            {
                more = routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more || owner.destroyed)
            {
                Stop();
                return;
            }
            waitingOn = routine.Current;
            if (waitingOn is WaitForSeconds w)
                resumeAt = Time.time + w.seconds;
            else if (waitingOn is IEnumerator nested && !(waitingOn is CustomYieldInstruction))
                waitingOn = owner.StartCoroutine(nested);
        }
    }
}
