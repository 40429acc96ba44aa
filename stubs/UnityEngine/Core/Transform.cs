// Stand-in for the Unity engine: Transform (hierarchy, sibling order and the TRS pose composed through the parents).
using System.Collections;
using System.Collections.Generic;
using UnityStandIn;
using SN = System.Numerics;

namespace UnityEngine
{
    /// <summary>
    /// Keeps each transform's local position, rotation (held both as a Unity and a System.Numerics
    /// quaternion) and scale, along with its parent and ordered child list. World position,
    /// rotation and scale are worked out by walking up the parents on every read instead of being
    /// cached.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        internal SN.Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal SN.Quaternion lrN = SN.Quaternion.Identity;
        internal SN.Vector3 ls = SN.Vector3.One;
        private bool changed = true;

        internal Transform()
        {
        }

        // The local position; a RectTransform derives it from its anchors.
        internal virtual SN.Vector3 LocalPos
        {
            get { return lp; }
            set { lp = value; }
        }

        public Transform parent
        {
            get { return parentT; }
            set { SetParent(value, true); }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public int GetSiblingIndex()
        {
            if (parentT != null)
            {
                return parentT.children.IndexOf(this);
            }
            int index = 0;
            foreach (GameObject go in Engine.objects)
            {
                if (go == owner)
                {
                    return index;
                }
                if (go.transform.parentT == null && !go.destroyed)
                {
                    index++;
                }
            }
            return 0;
        }

        public void SetSiblingIndex(int index)
        {
            // A root transform is left where it is, unlike Unity, which reorders a root object
            // among the scene's root objects.
            if (parentT == null)
            {
                return;
            }
            List<Transform> list = parentT.children;
            list.Remove(this);
            list.Insert(System.Math.Max(0, System.Math.Min(index, list.Count)), this);
            MarkChanged();
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            for (Transform t = parent; t != null; t = t.parentT)
            {
                if (t == this)
                {
                    return;
                }
            }
            if (parent == parentT)
            {
                return;
            }
            SN.Vector3 worldPos = WorldPoint(SN.Vector3.Zero);
            SN.Quaternion worldRot = WorldRotN;
            SN.Vector3 worldScale = LossyN;
            if (parentT != null)
            {
                parentT.children.Remove(this);
            }
            parentT = parent;
            if (parent != null)
            {
                parent.children.Add(this);
            }
            if (worldPositionStays)
            {
                SetWorldRotN(worldRot);
                ls = parentT == null ? worldScale : TransformMath.Divide(worldScale, parentT.LossyN);
                LocalPos = parentT == null ? worldPos : parentT.InversePoint(worldPos);
            }
            MarkChanged();
            Engine.RefreshTree(owner);
        }

        public Vector3 position
        {
            get { return TransformMath.U(WorldPoint(SN.Vector3.Zero)); }
            set
            {
                SN.Vector3 p = TransformMath.N(value);
                LocalPos = parentT == null ? p : parentT.InversePoint(p);
                MarkChanged();
            }
        }

        public Vector3 localPosition
        {
            get { return TransformMath.U(LocalPos); }
            set
            {
                LocalPos = TransformMath.N(value);
                MarkChanged();
            }
        }

        public Quaternion rotation
        {
            get { return parentT == null ? lr : TransformMath.U(WorldRotN); }
            set
            {
                if (parentT == null)
                {
                    localRotation = value;
                }
                else
                {
                    SetWorldRotN(TransformMath.N(value));
                    MarkChanged();
                }
            }
        }

        public Quaternion localRotation
        {
            get { return lr; }
            set
            {
                lr = value;
                lrN = TransformMath.N(value);
                MarkChanged();
            }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value.x, value.y, value.z); }
        }

        public Vector3 localScale
        {
            get { return TransformMath.U(ls); }
            set
            {
                ls = TransformMath.N(value);
                MarkChanged();
            }
        }

        public bool hasChanged
        {
            get { return changed; }
            set { changed = value; }
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            SetLocalRotN(lrN * TransformMath.N(Quaternion.Euler(xAngle, yAngle, zAngle)));
            MarkChanged();
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            return TransformMath.U(InversePoint(TransformMath.N(position)));
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Like Unity: walks the children by index, so changes made during the loop show.
            for (int i = 0; i < children.Count; i++)
            {
                yield return children[i];
            }
        }

        internal SN.Quaternion WorldRotN
        {
            get { return parentT == null ? lrN : parentT.WorldRotN * lrN; }
        }

        internal SN.Vector3 LossyN
        {
            get { return parentT == null ? ls : parentT.LossyN * ls; }
        }

        internal Vector3 TransformPoint(Vector3 p)
        {
            return TransformMath.U(WorldPoint(TransformMath.N(p)));
        }

        internal SN.Vector3 WorldPoint(SN.Vector3 local)
        {
            SN.Vector3 p = LocalPos + TransformMath.Rotate(lrN, ls * local);
            return parentT == null ? p : parentT.WorldPoint(p);
        }

        internal SN.Vector3 InversePoint(SN.Vector3 world)
        {
            SN.Vector3 p = parentT == null ? world : parentT.InversePoint(world);
            p = TransformMath.Rotate(SN.Quaternion.Inverse(lrN), p - LocalPos);
            return TransformMath.Divide(p, ls);
        }

        private void SetWorldRotN(SN.Quaternion world)
        {
            SetLocalRotN(parentT == null ? world : SN.Quaternion.Inverse(parentT.WorldRotN) * world);
        }

        private void SetLocalRotN(SN.Quaternion q)
        {
            q = SN.Quaternion.Normalize(q);
            // Rotations within 1e-6 of identity on every axis are stored as exact identity here,
            // while Unity keeps the computed value. This happens for the rotation setter and
            // Rotate, but not for the localRotation setter.
            if (System.Math.Abs(q.X) < 1e-6f && System.Math.Abs(q.Y) < 1e-6f && System.Math.Abs(q.Z) < 1e-6f)
            {
                lrN = SN.Quaternion.Identity;
                lr = Quaternion.identity;
            }
            else
            {
                lrN = q;
                lr = TransformMath.U(q);
            }
        }

        // Unity sets hasChanged on the transform and on everything under it.
        internal void MarkChanged()
        {
            changed = true;
            foreach (Transform child in children)
            {
                child.MarkChanged();
            }
        }

        internal virtual void CopyFrom(Transform source)
        {
            lr = source.lr;
            lrN = source.lrN;
            ls = source.ls;
            lp = source.lp;
        }
    }
}
