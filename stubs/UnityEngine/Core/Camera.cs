// Stand-in for the Unity engine: Camera (orthographic screen/world mapping), Screen, Canvas and RenderMode.
using UnityStandIn;
using SN = System.Numerics;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private float aspectField = -1f;

        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (GameObject go in Engine.objects)
                {
                    if (!go.Findable)
                    {
                        continue;
                    }
                    foreach (Component c in go.components)
                    {
                        if (c is Camera cam && cam.enabledField)
                        {
                            if (go.CompareTag("MainCamera"))
                            {
                                return cam;
                            }
                            if (first == null)
                            {
                                first = cam;
                            }
                        }
                    }
                }
                // With no enabled camera tagged "MainCamera", this stub returns the first enabled
                // camera, unlike Unity, which returns null.
                return first;
            }
        }

        public float orthographicSize { get; set; } = 5f;

        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

        public RenderTexture targetTexture { get; set; }

        // Width over height of the camera's pixels (the target texture's, else the screen's) unless set.
        public float aspect
        {
            get
            {
                if (aspectField > 0f)
                {
                    return aspectField;
                }
                SN.Vector2 size = PixelSize();
                return size.X / size.Y;
            }
            set { aspectField = value; }
        }

        /// <summary>
        /// This stub only fills the target texture with backgroundColor, unlike Unity, which draws
        /// the scene.
        /// </summary>
        public void Render()
        {
            if (targetTexture != null)
            {
                targetTexture.FillInternal(backgroundColor);
            }
        }

        /// <summary>
        /// This stub always maps as an orthographic camera, unlike Unity, which uses the camera's
        /// projection, perspective included.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            SN.Vector2 size = PixelSize();
            SN.Vector2 k = UnitsPerPixel(size);
            SN.Vector3 local = new SN.Vector3((position.x - size.X * 0.5f) * k.X, (position.y - size.Y * 0.5f) * k.Y, position.z);
            Transform t = transform;
            return TransformMath.U(t.WorldPoint(SN.Vector3.Zero) + TransformMath.Rotate(t.WorldRotN, local));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            SN.Vector2 size = PixelSize();
            SN.Vector2 k = UnitsPerPixel(size);
            Transform t = transform;
            SN.Vector3 local = TransformMath.Rotate(SN.Quaternion.Inverse(t.WorldRotN), TransformMath.N(position) - t.WorldPoint(SN.Vector3.Zero));
            return new Vector3(local.X / k.X + size.X * 0.5f, local.Y / k.Y + size.Y * 0.5f, local.Z);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(pos.x, pos.y, 0f));
            Vector3 direction = TransformMath.U(TransformMath.Rotate(transform.WorldRotN, SN.Vector3.UnitZ));
            return new Ray(origin, direction);
        }

        internal SN.Vector2 PixelSize()
        {
            if (targetTexture != null && targetTexture.width > 0 && targetTexture.height > 0)
            {
                return new SN.Vector2(targetTexture.width, targetTexture.height);
            }
            return new SN.Vector2(Screen.width, Screen.height);
        }

        private SN.Vector2 UnitsPerPixel(SN.Vector2 size)
        {
            float ky = 2f * orthographicSize / size.Y;
            float kx = aspectField > 0f ? 2f * orthographicSize * aspectField / size.X : ky;
            return new SN.Vector2(kx, ky);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// This stub fixes the screen at 1920×1080, unlike Unity, which reports the real window
        /// size.
        /// </summary>
        internal static int widthField = 1920;
        internal static int heightField = 1080;

        public static int width
        {
            get { return widthField; }
        }

        public static int height
        {
            get { return heightField; }
        }
    }

    public enum RenderMode
    {
        /// <summary>
        /// This stub defines only ScreenSpaceOverlay, unlike Unity, which also has
        /// ScreenSpaceCamera and WorldSpace.
        /// </summary>
        ScreenSpaceOverlay = 0
    }

    public class Canvas : Behaviour
    {
        private RenderMode mode = RenderMode.ScreenSpaceOverlay;

        public RenderMode renderMode
        {
            get { return mode; }
            set
            {
                mode = value;
                Sync();
            }
        }

        public int sortingOrder { get; set; }

        public Camera worldCamera { get; set; }

        internal override void OnAttached()
        {
            if (!(owner.transform is RectTransform))
            {
                owner.AddComponentInternal(typeof(RectTransform));
            }
            Sync();
        }

        // A root Screen Space Overlay canvas covers the screen: world units are screen pixels, (0,0) the bottom-left corner.
        internal void Sync()
        {
            if (owner == null || destroyed || !owner.InScene || mode != RenderMode.ScreenSpaceOverlay || !(owner.transform is RectTransform rt))
            {
                return;
            }
            for (Transform t = rt.parentT; t != null; t = t.parentT)
            {
                if (t.owner.GetComponentOfType(typeof(Canvas)) != null)
                {
                    return;
                }
            }
            float w = Screen.width;
            float h = Screen.height;
            Vector2 zero = new Vector2(0f, 0f);
            Vector2 half = new Vector2(0.5f, 0.5f);
            if (rt.anchorMinField != zero || rt.anchorMaxField != zero || rt.pivotField != half
                || rt.sizeDeltaField != new Vector2(w, h) || rt.LossyN != SN.Vector3.One || !rt.WorldRotN.IsIdentity
                || rt.WorldPoint(SN.Vector3.Zero) != new SN.Vector3(w * 0.5f, h * 0.5f, 0f))
            {
                rt.anchorMinField = zero;
                rt.anchorMaxField = zero;
                rt.pivotField = half;
                rt.sizeDeltaField = new Vector2(w, h);
                rt.localRotation = Quaternion.identity;
                rt.rotation = Quaternion.identity;
                rt.ls = rt.parentT == null ? SN.Vector3.One : TransformMath.Divide(SN.Vector3.One, rt.parentT.LossyN);
                rt.position = new Vector3(w * 0.5f, h * 0.5f, 0f);
                rt.MarkChanged();
            }
        }
    }
}
