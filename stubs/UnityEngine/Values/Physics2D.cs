// Stand-in for the Unity engine: Ray, Collider2D, RaycastHit2D and Physics2D (only the members DrainPlan calls).
using System.Globalization;

namespace UnityEngine
{
    public struct Ray
    {
        internal Vector3 origin;
        internal Vector3 direction;

        internal Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Origin: {0}, Dir: {1}", origin, direction);
        }
    }

    // No 2D colliders are built in the stand-in's scenes; the type exists for RaycastHit2D.collider.
    public class Collider2D : Behaviour
    {
    }

    public struct RaycastHit2D
    {
        private Collider2D hitCollider;

        internal RaycastHit2D(Collider2D collider)
        {
            hitCollider = collider;
        }

        public Collider2D collider
        {
            get { return hitCollider; }
        }
    }

    public static class Physics2D
    {
        // Every 2D collider the ray passes through; the stand-in's scenes have none, so the list is empty.
        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray)
        {
            return new RaycastHit2D[0];
        }
    }
}
