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

        /// <summary>
        /// A destroyed component still gives its gameObject and transform in this stub, while Unity
        /// throws a MissingReferenceException on such access.
        /// </summary>
        public GameObject gameObject { get { return gameObjectValue; } }
        public Transform transform { get { return gameObjectValue.transform; } }
        internal override string GetName() { return gameObjectValue != null ? gameObjectValue.name : base.GetName(); }
        internal override void SetName(string value) { if (gameObjectValue != null) gameObjectValue.name = value; else base.SetName(value); }

        public bool CompareTag(string tag) { return gameObjectValue.CompareTag(tag); }
        public T GetComponent<T>() { return gameObjectValue.GetComponent<T>(); }
        public T[] GetComponents<T>() { return gameObjectValue.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return gameObjectValue.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return gameObjectValue.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObjectValue.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return gameObjectValue.GetComponentInParent<T>(); }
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
        public void StopAllCoroutines() { foreach (Coroutine c in coroutines.ToArray()) c.Stop(); }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool finished;
        internal object waitingOn;
        internal float resumeAt;
        internal int steppedFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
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
            else if (waitingOn is IEnumerator nested)
                waitingOn = owner.StartCoroutine(nested);
        }
    }
}
