// Stand-in for the Unity engine: GameObject with components, active state, layers, tags and the Find calls (not the engine).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool inScene;
        internal bool keptOnLoad;
        Transform transformValue;

        public GameObject() : this("") { }
        public GameObject(string name) : this(name, null, false) { }
        public GameObject(string name, params Type[] components) : this(name, null, false)
        {
            foreach (Type type in components)
                AddComponent(type);
        }

        internal GameObject(string name, Type transformType, bool detached)
        {
            this.name = name;
            transformValue = (Transform)Activator.CreateInstance(transformType ?? typeof(Transform));
            transformValue.gameObjectValue = this;
            this.components.Add(transformValue);
            if (!detached)
                World.Enter(this);
        }

        public Transform transform { get { return transformValue; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any int is stored as the layer in this stub, while Unity rejects values outside 0 to 31
        /// with an error.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string can be set as the tag here, while Unity throws a UnityException for a tag
        /// that is not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get { return activeSelfValue; } }
        public bool activeInHierarchy
        {
            get { return activeSelfValue && (transformValue.parent == null || transformValue.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (value == activeSelfValue)
                return;
            bool wasActive = activeInHierarchy;
            activeSelfValue = value;
            if (inScene && wasActive != activeInHierarchy)
            {
                if (value)
                    World.Activate(this);
                else
                    World.Deactivate(this);
            }
        }

        public bool CompareTag(string tag) { return this.tag == tag; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                    if (needed != null && GetComponent(needed) == null)
                        AddComponent(needed);
            Component component = AddComponentQuietly(type);
            Serializer.InitDefaults(component);
            if (inScene && activeInHierarchy)
                World.Awaken(component);
            return component;
        }

        internal Component AddComponentQuietly(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (transformValue.GetType() == type)
                    return transformValue;
                var replacement = (Transform)Activator.CreateInstance(type);
                replacement.gameObjectValue = this;
                replacement.TakeOver(transformValue);
                components[components.IndexOf(transformValue)] = replacement;
                transformValue.destroyed = true;
                transformValue = replacement;
                return replacement;
            }
            var component = (Component)Activator.CreateInstance(type);
            component.gameObjectValue = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed)
                    return c;
            return null;
        }
        public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }
        public Component[] GetComponents(Type type) { return components.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public Component GetComponentInChildren(Type type, bool includeInactive) { return GetComponentsInChildren(type, includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var found = new List<Component>();
            CollectInChildren(this, type, includeInactive, found);
            return found.ToArray();
        }
        static void CollectInChildren(GameObject go, Type type, bool includeInactive, List<Component> found)
        {
            if (!includeInactive && !go.activeInHierarchy)
                return;
            found.AddRange(go.GetComponents(type));
            foreach (Transform child in go.transform)
                CollectInChildren(child.gameObject, type, includeInactive, found);
        }

        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
        public Component GetComponentInParent(Type type) { return GetComponentsInParent(type, false).FirstOrDefault(); }
        public Component[] GetComponentsInParent(Type type, bool includeInactive)
        {
            var found = new List<Component>();
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    found.AddRange(t.gameObject.GetComponents(type));
            return found.ToArray();
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (GameObject root in World.SceneObjects())
                    if (root.transform.parent == null && root.name == parts[0] && root.activeInHierarchy)
                    {
                        Transform t = root.transform.Find(parts[1]);
                        if (t != null && t.gameObject.activeInHierarchy)
                            return t.gameObject;
                    }
                return null;
            }
            return World.SceneObjects().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
        }
        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws a
        /// UnityException.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            return World.SceneObjects().FirstOrDefault(go => go.tag == tag && go.activeInHierarchy);
        }
    }

    public enum Space { World = 0, Self = 1 }
}
