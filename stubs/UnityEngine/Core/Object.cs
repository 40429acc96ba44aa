// Stand-in for the Unity engine: UnityEngine.Object (Unity's null, Destroy, Find*, Instantiate).
using UnityStandIn;

namespace UnityEngine
{
    /// <summary>
    /// Destroyed objects compare equal to null as in Unity; Destroy only schedules the object with
    /// the engine, and Find* and Instantiate hand off to the engine and the cloner.
    /// </summary>
    public class Object
    {
        internal string objectName = "";
        internal bool destroyed;
        internal bool destroyPending;

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName()
        {
            return objectName;
        }

        internal virtual void SetName(string value)
        {
            objectName = value;
        }

        // Unity's null: an object that has been destroyed compares equal to null.
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = ReferenceEquals(x, null);
            bool yNull = ReferenceEquals(y, null);
            if (xNull && yNull)
            {
                return true;
            }
            if (yNull)
            {
                return x.destroyed;
            }
            if (xNull)
            {
                return y.destroyed;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return exists != null;
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (ReferenceEquals(o, null) && other != null)
            {
                return false;
            }
            return this == o;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return destroyed ? "null" : name + " (" + GetType().FullName + ")";
        }

        public static void Destroy(Object obj)
        {
            if (!ReferenceEquals(obj, null) && !obj.destroyed)
            {
                Engine.ScheduleDestroy(obj);
            }
        }

        /// <summary>
        /// The body is empty here, while Unity moves the object into its DontDestroyOnLoad scene so
        /// that a scene load keeps it.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            return Engine.FindFirst<T>();
        }

        public static T FindAnyObjectByType<T>() where T : Object
        {
            return Engine.FindFirst<T>();
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, false, default(Vector3), default(Quaternion));
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, null, true, position, rotation);
        }

        internal Object ShallowCopy()
        {
            return (Object)MemberwiseClone();
        }
    }
}
