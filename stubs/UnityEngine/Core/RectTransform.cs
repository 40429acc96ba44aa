// Stand-in for the Unity engine: RectTransform (anchors, pivot, size; the local position follows the parent's rect) and RectTransformUtility.
using UnityStandIn;
using SN = System.Numerics;

namespace UnityEngine
{
    /// <summary>
    /// The local position is derived from the anchors, the pivot and the parent's rect on each read
    /// and write, so anchoredPosition stays the stored value. A parent without a RectTransform
    /// counts as a zero-size rect at the origin.
    /// </summary>
    public class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        internal Vector2 anchorMinField = new Vector2(0.5f, 0.5f);
        internal Vector2 anchorMaxField = new Vector2(0.5f, 0.5f);
        internal Vector2 pivotField = new Vector2(0.5f, 0.5f);
        internal Vector2 sizeDeltaField = new Vector2(100f, 100f);
        internal Vector2 anchoredField = new Vector2(0f, 0f);

        internal RectTransform()
        {
        }

        // anchoredPosition is the pivot's offset from the anchor reference point in the parent's rect.
        internal override SN.Vector3 LocalPos
        {
            get
            {
                SN.Vector2 r = ReferencePoint();
                return new SN.Vector3(r.X + anchoredField.x, r.Y + anchoredField.y, lp.Z);
            }
            set
            {
                SN.Vector2 r = ReferencePoint();
                anchoredField = new Vector2(value.X - r.X, value.Y - r.Y);
                lp = value;
            }
        }

        public Vector2 anchoredPosition
        {
            get { return anchoredField; }
            set
            {
                anchoredField = value;
                MarkChanged();
            }
        }

        public Vector2 anchorMin
        {
            get { return anchorMinField; }
            set
            {
                anchorMinField = value;
                MarkChanged();
            }
        }

        public Vector2 anchorMax
        {
            get { return anchorMaxField; }
            set
            {
                anchorMaxField = value;
                MarkChanged();
            }
        }

        public Vector2 pivot
        {
            get { return pivotField; }
            set
            {
                pivotField = value;
                MarkChanged();
            }
        }

        public Vector2 sizeDelta
        {
            get { return sizeDeltaField; }
            set
            {
                sizeDeltaField = value;
                MarkChanged();
            }
        }

        public Vector2 offsetMin
        {
            get
            {
                return new Vector2(anchoredField.x - sizeDeltaField.x * pivotField.x, anchoredField.y - sizeDeltaField.y * pivotField.y);
            }
            set
            {
                Vector2 current = offsetMin;
                float dx = value.x - current.x;
                float dy = value.y - current.y;
                sizeDeltaField = new Vector2(sizeDeltaField.x - dx, sizeDeltaField.y - dy);
                anchoredField = new Vector2(anchoredField.x + dx * (1f - pivotField.x), anchoredField.y + dy * (1f - pivotField.y));
                MarkChanged();
            }
        }

        public Vector2 offsetMax
        {
            get
            {
                return new Vector2(anchoredField.x + sizeDeltaField.x * (1f - pivotField.x), anchoredField.y + sizeDeltaField.y * (1f - pivotField.y));
            }
            set
            {
                Vector2 current = offsetMax;
                float dx = value.x - current.x;
                float dy = value.y - current.y;
                sizeDeltaField = new Vector2(sizeDeltaField.x + dx, sizeDeltaField.y + dy);
                anchoredField = new Vector2(anchoredField.x + dx * pivotField.x, anchoredField.y + dy * pivotField.y);
                MarkChanged();
            }
        }

        public Rect rect
        {
            get
            {
                SN.Vector2 size = Size();
                return new Rect(-pivotField.x * size.X, -pivotField.y * size.Y, size.X, size.Y);
            }
        }

        public void SetSizeWithCurrentAnchors(RectTransform.Axis axis, float size)
        {
            Rect p = ParentRect();
            if (axis == Axis.Horizontal)
            {
                sizeDeltaField = new Vector2(size - (anchorMaxField.x - anchorMinField.x) * p.width, sizeDeltaField.y);
            }
            else
            {
                sizeDeltaField = new Vector2(sizeDeltaField.x, size - (anchorMaxField.y - anchorMinField.y) * p.height);
            }
            MarkChanged();
        }

        // Bottom-left, top-left, top-right, bottom-right, in world space.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            // A null or short array returns silently here, while Unity logs an error for it before
            // returning.
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                return;
            }
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }

        internal SN.Vector2 Size()
        {
            Rect p = ParentRect();
            return new SN.Vector2((anchorMaxField.x - anchorMinField.x) * p.width + sizeDeltaField.x,
                (anchorMaxField.y - anchorMinField.y) * p.height + sizeDeltaField.y);
        }

        private Rect ParentRect()
        {
            return parentT is RectTransform prt ? prt.rect : new Rect(0f, 0f, 0f, 0f);
        }

        private SN.Vector2 ReferencePoint()
        {
            Rect p = ParentRect();
            float ax = anchorMinField.x + (anchorMaxField.x - anchorMinField.x) * pivotField.x;
            float ay = anchorMinField.y + (anchorMaxField.y - anchorMinField.y) * pivotField.y;
            return new SN.Vector2(p.x + ax * p.width, p.y + ay * p.height);
        }

        internal override void CopyFrom(Transform source)
        {
            base.CopyFrom(source);
            if (source is RectTransform r)
            {
                anchorMinField = r.anchorMinField;
                anchorMaxField = r.anchorMaxField;
                pivotField = r.pivotField;
                sizeDeltaField = r.sizeDeltaField;
                anchoredField = r.anchoredField;
            }
        }
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = new Vector2(0f, 0f);
            SN.Vector3 origin;
            SN.Vector3 direction;
            if (cam == null)
            {
                // Screen Space Overlay: world units are screen pixels.
                origin = new SN.Vector3(screenPoint.x, screenPoint.y, 0f);
                direction = SN.Vector3.UnitZ;
            }
            else
            {
                // The ray runs along the camera's forward axis from the screen point at depth 0.
                // This agrees with Unity's ScreenPointToRay for an orthographic camera, but for a
                // perspective camera Unity's ray passes from the camera through the pixel instead.
                origin = TransformMath.N(cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f)));
                direction = TransformMath.Rotate(cam.transform.WorldRotN, SN.Vector3.UnitZ);
            }
            SN.Vector3 planePoint = rect.WorldPoint(SN.Vector3.Zero);
            SN.Vector3 normal = TransformMath.Rotate(rect.WorldRotN, SN.Vector3.UnitZ);
            float denom = SN.Vector3.Dot(direction, normal);
            if (System.Math.Abs(denom) < 1e-6f)
            {
                return false;
            }
            float t = SN.Vector3.Dot(planePoint - origin, normal) / denom;
            SN.Vector3 local = rect.InversePoint(origin + direction * t);
            localPoint = new Vector2(local.X, local.Y);
            return true;
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null)
            {
                return new Vector2(worldPoint.x, worldPoint.y);
            }
            Vector3 s = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(s.x, s.y);
        }
    }
}
