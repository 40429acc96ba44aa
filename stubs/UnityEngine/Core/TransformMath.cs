// Stand-in for the Unity engine: internal conversions between Unity's value types and System.Numerics for the transform hierarchy.
using System;
using SN = System.Numerics;

namespace UnityEngine
{
    internal static class TransformMath
    {
        internal static SN.Vector3 N(Vector3 v)
        {
            return new SN.Vector3(v.x, v.y, v.z);
        }

        internal static Vector3 U(SN.Vector3 v)
        {
            return new Vector3(v.X, v.Y, v.Z);
        }

        // The rotation of a Unity quaternion, read from the images of the three axes.
        internal static SN.Quaternion N(Quaternion q)
        {
            Vector3 r = q * new Vector3(1f, 0f, 0f);
            Vector3 u = q * new Vector3(0f, 1f, 0f);
            Vector3 f = q * new Vector3(0f, 0f, 1f);
            if (N(r).LengthSquared() < 0.25f || N(u).LengthSquared() < 0.25f)
            {
                return SN.Quaternion.Identity;
            }
            SN.Matrix4x4 m = new SN.Matrix4x4(r.x, r.y, r.z, 0f, u.x, u.y, u.z, 0f, f.x, f.y, f.z, 0f, 0f, 0f, 0f, 1f);
            return SN.Quaternion.Normalize(SN.Quaternion.CreateFromRotationMatrix(m));
        }

        // Back to a Unity quaternion through Euler angles in Unity's order (z, then x, then y).
        internal static Quaternion U(SN.Quaternion q)
        {
            SN.Vector3 r = SN.Vector3.Transform(SN.Vector3.UnitX, q);
            SN.Vector3 u = SN.Vector3.Transform(SN.Vector3.UnitY, q);
            SN.Vector3 f = SN.Vector3.Transform(SN.Vector3.UnitZ, q);
            const float deg = 180f / MathF.PI;
            float x, y, z;
            if (Math.Abs(f.Y) > 0.99999f)
            {
                x = f.Y < 0f ? 90f : -90f;
                y = MathF.Atan2(-r.Z, r.X) * deg;
                z = 0f;
            }
            else
            {
                x = MathF.Asin(-f.Y) * deg;
                y = MathF.Atan2(f.X, f.Z) * deg;
                z = MathF.Atan2(r.Y, u.Y) * deg;
            }
            return Quaternion.Euler(x, y, z);
        }

        internal static SN.Vector3 Rotate(SN.Quaternion q, SN.Vector3 v)
        {
            return q.IsIdentity ? v : SN.Vector3.Transform(v, q);
        }

        internal static SN.Vector3 Divide(SN.Vector3 a, SN.Vector3 b)
        {
            return new SN.Vector3(b.X == 0f ? 0f : a.X / b.X, b.Y == 0f ? 0f : a.Y / b.Y, b.Z == 0f ? 0f : a.Z / b.Z);
        }
    }
}
