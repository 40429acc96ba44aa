// Stand-in for the Unity engine: what Object.Instantiate does (clone a hierarchy, copy serialized fields, remap references into the clone).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityStandIn;

namespace UnityEngine
{
    /// <summary>
    /// Clones an object for Object.Instantiate. A GameObject, or a component's GameObject, is
    /// rebuilt recursively with new component instances. Serialized fields are then copied, with
    /// references into the cloned hierarchy remapped through one reference-keyed map. The clone is
    /// then reparented, posed and returned as the counterpart of the original. Any other Object
    /// gets a memberwise shallow copy, so lists and class instances it holds are shared with the
    /// original, whereas Unity copies them through its serializer.
    /// </summary>
    internal static class Cloner
    {
        private const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly Assembly EngineAssembly = typeof(Object).Assembly;
        private static readonly Dictionary<Type, bool> plainStructs = new Dictionary<Type, bool>();

        internal static Object Clone(Object original, Transform parent, bool setPose, Vector3 position, Quaternion rotation)
        {
            if (ReferenceEquals(original, null) || original.destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject;
            if (source == null && original is Component comp)
            {
                source = comp.owner;
            }
            if (source == null)
            {
                Object copy = original.ShallowCopy();
                copy.destroyed = false;
                copy.destroyPending = false;
                copy.objectName = original.objectName + "(Clone)";
                return copy;
            }

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<Component[]> pairs = new List<Component[]>();
            GameObject root = CloneTree(source, map, pairs);
            root.outOfScene = true;
            root.objectName = source.objectName + "(Clone)";
            foreach (Component[] pair in pairs)
            {
                CopyFields(pair[0], pair[1], map, 0);
                if (pair[0] is Behaviour b)
                {
                    ((Behaviour)pair[1]).enabledField = b.enabledField;
                }
            }
            foreach (Component[] pair in pairs)
            {
                pair[1].OnAttached();
            }
            Transform t = root.transform;
            if (parent != null)
            {
                t.SetParent(parent, false);
            }
            if (setPose)
            {
                t.position = position;
                t.rotation = rotation;
            }
            root.outOfScene = false;
            Engine.RefreshTree(root);
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map, List<Component[]> pairs)
        {
            GameObject go = new GameObject(source.objectName, source.transform is RectTransform);
            go.activeField = source.activeField;
            go.tag = source.tag;
            go.transform.CopyFrom(source.transform);
            map[source] = go;
            map[source.transform] = go.transform;
            for (int i = 1; i < source.components.Count; i++)
            {
                Component sc = source.components[i];
                Component c = (Component)Activator.CreateInstance(sc.GetType(), true);
                c.owner = go;
                go.components.Add(c);
                if (c is MonoBehaviour mb)
                {
                    Engine.behaviours.Add(mb);
                }
                map[sc] = c;
                pairs.Add(new[] { sc, c });
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject cc = CloneTree(child.owner, map, pairs);
                cc.transform.parentT = go.transform;
                go.transform.children.Add(cc.transform);
            }
            return go;
        }

        // Serialized fields: for the program's scripts Unity's rules (public or [SerializeField]; not static, readonly or
        // [NonSerialized]); for the stand-in's own built-in components every instance field not marked [NonSerialized].
        private static void CopyFields(object source, object target, Dictionary<object, object> map, int depth)
        {
            for (Type t = source.GetType(); t != null && t != typeof(object) && !IsCoreType(t); t = t.BaseType)
            {
                bool builtin = t.Assembly == EngineAssembly;
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        continue;
                    }
                    if (!builtin && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
                    {
                        continue;
                    }
                    if (TryCopy(f.GetValue(source), f.FieldType, map, builtin, depth, out object value))
                    {
                        f.SetValue(target, value);
                    }
                }
            }
        }

        private static bool IsCoreType(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(GameObject) || t == typeof(Transform) || t == typeof(RectTransform);
        }

        private static bool TryCopy(object value, Type type, Dictionary<object, object> map, bool builtin, int depth, out object result)
        {
            result = value;
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (value != null && map.TryGetValue(value, out object mapped))
                {
                    result = mapped;
                }
                return true;
            }
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal))
            {
                return true;
            }
            if (typeof(Delegate).IsAssignableFrom(type))
            {
                if (!builtin)
                {
                    return false;
                }
                result = RemapDelegate((Delegate)value, map);
                return true;
            }
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                if (type.GetArrayRank() != 1 || !Copyable(element, builtin))
                {
                    return false;
                }
                if (value == null)
                {
                    return true;
                }
                Array src = (Array)value;
                if (IsPlain(element))
                {
                    result = src.Clone();
                    return true;
                }
                Array dst = Array.CreateInstance(element, src.Length);
                for (int i = 0; i < src.Length; i++)
                {
                    TryCopy(src.GetValue(i), element, map, builtin, depth + 1, out object item);
                    dst.SetValue(item, i);
                }
                result = dst;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type element = type.GetGenericArguments()[0];
                if (!Copyable(element, builtin))
                {
                    return false;
                }
                if (value == null)
                {
                    return true;
                }
                IList dst = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    TryCopy(item, element, map, builtin, depth + 1, out object copied);
                    dst.Add(copied);
                }
                result = dst;
                return true;
            }
            if (!Copyable(type, builtin) || depth > 10)
            {
                return false;
            }
            // A null field of a [Serializable] class type stays null in the clone here, while
            // Unity's serializer, which does not keep null for such fields, gives the clone a new
            // instance.
            if (value == null || IsPlain(type))
            {
                return true;
            }
            // The copy takes the runtime type of the value, while Unity's serializer, without
            // [SerializeReference], stores the field as its declared type, so a derived instance
            // comes back as the base type there.
            Type actual = value.GetType();
            object copy = actual.IsValueType || actual.GetConstructor(Type.EmptyTypes) == null
                ? RuntimeHelpers.GetUninitializedObject(actual)
                : Activator.CreateInstance(actual, true);
            CopyFields(value, copy, map, depth + 1);
            result = copy;
            return true;
        }

        // Types whose values Unity serializes by value: its own structs and classes, and [Serializable] types of the program.
        private static bool Copyable(Type type, bool builtin)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            if (typeof(Delegate).IsAssignableFrom(type))
            {
                return builtin;
            }
            if (type.IsInterface || type.IsAbstract || type.IsPointer || type == typeof(object) || type.IsGenericTypeDefinition)
            {
                return false;
            }
            if (type.Assembly == EngineAssembly)
            {
                return true;
            }
            string assembly = type.Assembly.GetName().Name;
            if (type.Assembly == typeof(object).Assembly || assembly.StartsWith("System") || assembly.StartsWith("Microsoft"))
            {
                return false;
            }
            return type.IsDefined(typeof(SerializableAttribute), false);
        }

        // A struct with no reference inside (other than strings) is copied as it is.
        private static bool IsPlain(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string))
            {
                return true;
            }
            if (!type.IsValueType)
            {
                return false;
            }
            lock (plainStructs)
            {
                if (plainStructs.TryGetValue(type, out bool known))
                {
                    return known;
                }
            }
            bool plain = true;
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (f.FieldType != type && !IsPlain(f.FieldType))
                {
                    plain = false;
                    break;
                }
            }
            lock (plainStructs)
            {
                plainStructs[type] = plain;
            }
            return plain;
        }

        // A listener bound to an object of the cloned hierarchy is bound to its counterpart in the clone.
        private static Delegate RemapDelegate(Delegate value, Dictionary<object, object> map)
        {
            if (value == null)
            {
                return null;
            }
            Delegate result = null;
            foreach (Delegate d in value.GetInvocationList())
            {
                Delegate item = d;
                if (d.Target != null && map.TryGetValue(d.Target, out object target))
                {
                    item = Delegate.CreateDelegate(d.GetType(), target, d.Method);
                }
                result = Delegate.Combine(result, item);
            }
            return result;
        }
    }
}
