// Stand-in for the Unity engine: GameObject (components, activation, tags, component searches).
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeField = true;
        internal bool outOfScene;
        private string tagField = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        internal GameObject(string name, bool withRectTransform)
        {
            objectName = name;
            Transform t = withRectTransform ? new RectTransform() : new Transform();
            t.owner = this;
            components.Add(t);
            Engine.objects.Add(this);
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return activeField; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parentT)
                {
                    if (!t.owner.activeField)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public string tag
        {
            get { return tagField; }
            // Any string is accepted as a tag here, while Unity throws for a tag that is not
            // defined in the Tag Manager.
            set { tagField = value ?? "Untagged"; }
        }

        public bool CompareTag(string tag)
        {
            return tagField == tag;
        }

        public void SetActive(bool value)
        {
            if (activeField == value)
            {
                return;
            }
            activeField = value;
            Engine.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponentInternal(typeof(T));
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T found)
                {
                    return found;
                }
            }
            return default(T);
        }

        public T GetComponentInChildren<T>()
        {
            return activeInHierarchy ? FindInChildren<T>(this) : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            List<T> list = new List<T>();
            if (activeInHierarchy)
            {
                CollectInChildren(this, list);
            }
            return list.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parentT)
            {
                if (t.owner.activeInHierarchy)
                {
                    T found = t.owner.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default(T);
        }

        public Component GetComponentInParent(Type type)
        {
            for (Transform t = transform; t != null; t = t.parentT)
            {
                if (t.owner.activeInHierarchy)
                {
                    foreach (Component c in t.owner.components)
                    {
                        if (type.IsInstanceOfType(c))
                        {
                            return c;
                        }
                    }
                }
            }
            return null;
        }

        private static T FindInChildren<T>(GameObject go)
        {
            T found = go.GetComponent<T>();
            if (found != null)
            {
                return found;
            }
            foreach (Transform child in go.transform.children)
            {
                if (child.owner.activeField)
                {
                    found = FindInChildren<T>(child.owner);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default(T);
        }

        private static void CollectInChildren<T>(GameObject go, List<T> list)
        {
            foreach (Component c in go.components)
            {
                if (c is T found)
                {
                    list.Add(found);
                }
            }
            foreach (Transform child in go.transform.children)
            {
                if (child.owner.activeField)
                {
                    CollectInChildren(child.owner, list);
                }
            }
        }

        // True while the object belongs to the scene: not destroyed and not (under) a prefab.
        internal bool InScene
        {
            get
            {
                if (destroyed)
                {
                    return false;
                }
                for (Transform t = transform; t != null; t = t.parentT)
                {
                    if (t.owner.outOfScene)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        // What Find* sees: in the scene, active in the hierarchy, and no Destroy called on it or a parent.
        internal bool Findable
        {
            get
            {
                if (destroyed)
                {
                    return false;
                }
                for (Transform t = transform; t != null; t = t.parentT)
                {
                    GameObject go = t.owner;
                    if (go.outOfScene || !go.activeField || go.destroyPending)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// No [DisallowMultipleComponent] check is made here, so a second instance is added, while
        /// Unity refuses it, logs an error and returns null.
        /// </summary>
        internal Component AddComponentInternal(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (req.requiredType != null && req.requiredType != type && GetComponentOfType(req.requiredType) == null)
                {
                    AddComponentInternal(req.requiredType);
                }
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(transform is RectTransform))
                {
                    ReplaceTransform(new RectTransform());
                }
                return transform;
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.owner = this;
            components.Add(c);
            c.OnAttached();
            if (c is MonoBehaviour mb)
            {
                Engine.behaviours.Add(mb);
                Engine.Refresh(mb);
            }
            return c;
        }

        internal Component GetComponentOfType(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        // Unity gives a GameObject a RectTransform in place of its Transform when one is added.
        private void ReplaceTransform(Transform replacement)
        {
            Transform old = transform;
            replacement.owner = this;
            replacement.parentT = old.parentT;
            if (old.parentT != null)
            {
                List<Transform> siblings = old.parentT.children;
                siblings[siblings.IndexOf(old)] = replacement;
            }
            foreach (Transform child in old.children)
            {
                child.parentT = replacement;
                replacement.children.Add(child);
            }
            replacement.lr = old.lr;
            replacement.lrN = old.lrN;
            replacement.ls = old.ls;
            components[0] = replacement;
            replacement.LocalPos = old.LocalPos;
            old.destroyed = true;
        }
    }
}
