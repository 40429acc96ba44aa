// Stand-in for the Unity engine: Bounds (only the members DrainPlan calls).
using System.Globalization;

namespace UnityEngine
{
    public struct Bounds
    {
        internal Vector3 center;
        internal Vector3 extents;

        internal Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = size * 0.5f;
        }

        internal Vector3 size
        {
            get { return extents * 2f; }
        }

        internal Vector3 min
        {
            get { return center - extents; }
        }

        internal Vector3 max
        {
            get { return center + extents; }
        }

        // The box's faces count as inside.
        public bool Contains(Vector3 point)
        {
            Vector3 lo = min;
            Vector3 hi = max;
            return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Center: {0}, Extents: {1}", center, extents);
        }
    }
}
