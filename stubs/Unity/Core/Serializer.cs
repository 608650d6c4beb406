// Stand-in for the Unity engine: the defaults and field copies of Unity's serializer for new and instantiated objects (not the engine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serializer
    {
        /// <summary>
        /// Nesting stops at depth 7 in this stub, while Unity's serializer stops at depth 10.
        /// </summary>
        const int maxDepth = 7;
        static readonly Assembly engine = typeof(Object).Assembly;

        static IEnumerable<FieldInfo> Fields(Type type, bool engineFields)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object) || t == typeof(Transform))
                    yield break;
                bool isEngineType = t.Assembly == engine;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType))
                        continue;
                    if (isEngineType ? engineFields : (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                        yield return f;
                }
            }
        }

        static bool IsList(Type type) { return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>); }
        static bool IsSerializableClass(Type type)
        {
            return type.IsClass && !type.IsAbstract && type != typeof(string) && !typeof(Object).IsAssignableFrom(type)
                && type.IsDefined(typeof(SerializableAttribute), false) && !IsList(type) && type.GetConstructor(Type.EmptyTypes) != null;
        }

        // Unity's serializer gives serialized strings "", empty lists and arrays, and new instances of [Serializable] classes.
        internal static void InitDefaults(object target, int depth = 0)
        {
            if (depth >= maxDepth || target.GetType().Assembly == engine)
                return;
            foreach (FieldInfo f in Fields(target.GetType(), false))
            {
                if (f.GetValue(target) != null)
                    continue;
                Type type = f.FieldType;
                if (type == typeof(string))
                    f.SetValue(target, "");
                else if (type.IsArray && type.GetArrayRank() == 1)
                    f.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                else if (IsList(type))
                    f.SetValue(target, Activator.CreateInstance(type));
                else if (IsSerializableClass(type))
                {
                    object value = Activator.CreateInstance(type);
                    InitDefaults(value, depth + 1);
                    f.SetValue(target, value);
                }
            }
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            if (from is Behaviour b)
                ((Behaviour)to).enabledValue = b.enabledValue;
            foreach (FieldInfo f in Fields(from.GetType(), true))
            {
                object value = f.GetValue(from);
                if (TryRemap(value, f.FieldType, map, depth, out object copy))
                    f.SetValue(to, copy);
            }
        }

        static bool TryRemap(object value, Type declared, Dictionary<Object, Object> map, int depth, out object copy)
        {
            copy = value;
            if (value != null && value.GetType().IsValueType && value.GetType().Assembly != engine && value.GetType().IsDefined(typeof(SerializableAttribute), false) && depth < maxDepth)
            {
                copy = RuntimeHelpers.GetObjectValue(value);
                CopyFields(value, copy, map, depth + 1);
                return true;
            }
            if (value == null || value is string || declared.IsPrimitive || declared.IsEnum || value.GetType().IsValueType)
                return true;
            if (value is Object o)
            {
                copy = map.TryGetValue(o, out Object mapped) ? mapped : o;
                return true;
            }
            if (value is Array array && array.Rank == 1)
            {
                Type element = array.GetType().GetElementType();
                Array result = Array.CreateInstance(element, typeof(Delegate).IsAssignableFrom(element) ? 0 : array.Length);
                for (int i = 0; i < result.Length; i++)
                    if (TryRemap(array.GetValue(i), element, map, depth + 1, out object item))
                        result.SetValue(item, i);
                copy = result;
                return true;
            }
            if (IsList(value.GetType()))
            {
                Type element = value.GetType().GetGenericArguments()[0];
                var result = (IList)Activator.CreateInstance(value.GetType());
                if (!typeof(Delegate).IsAssignableFrom(element))
                    foreach (object item in (IList)value)
                        result.Add(TryRemap(item, element, map, depth + 1, out object mapped) ? mapped : null);
                copy = result;
                return true;
            }
            if (IsSerializableClass(value.GetType()) && depth < maxDepth)
            {
                // The copy takes the runtime type of the value, while Unity's serializer rebuilds
                // a plain [Serializable] field as its declared type, so a subclass instance is not
                // kept there.
                copy = Activator.CreateInstance(value.GetType());
                CopyFields(value, copy, map, depth + 1);
                return true;
            }
            return false;
        }
    }
}
