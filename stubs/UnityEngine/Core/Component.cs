// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour (messages and coroutines run by the stand-in's player loop).
using System.Collections;
using UnityStandIn;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject
        {
            get { return owner; }
        }

        public Transform transform
        {
            get { return owner == null ? null : owner.transform; }
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return owner.GetComponentInChildren<T>();
        }

        public T GetComponentInParent<T>()
        {
            return owner.GetComponentInParent<T>();
        }

        internal override string GetName()
        {
            return owner == null ? objectName : owner.name;
        }

        internal override void SetName(string value)
        {
            if (owner == null)
            {
                objectName = value;
            }
            else
            {
                owner.name = value;
            }
        }

        // Called once the component sits on its GameObject (AddComponent, or a clone made by Instantiate).
        internal virtual void OnAttached()
        {
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;

        public bool enabled
        {
            get { return enabledField; }
            set
            {
                if (enabledField == value)
                {
                    return;
                }
                enabledField = value;
                if (this is MonoBehaviour mb)
                {
                    Engine.Refresh(mb);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool isOn;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this)
            {
                routine.done = true;
            }
        }

        public void StopAllCoroutines()
        {
            Engine.StopCoroutines(this);
        }
    }
}
