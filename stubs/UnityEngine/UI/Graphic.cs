// Stand-in for the Unity engine: UnityEngine.UI graphics (Graphic, MaskableGraphic, Image, RawImage, VertexHelper; only the members DrainPlan calls). Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Mesh data filled by Graphic.OnPopulateMesh; kept so it can be inspected.
    public class VertexHelper
    {
        internal readonly List<Vector3> positions = new List<Vector3>();
        internal readonly List<Color32> colors = new List<Color32>();
        internal readonly List<Vector4> uvs = new List<Vector4>();
        internal readonly List<int> indices = new List<int>();

        /// <summary>
        /// The constructor is internal here, so only stub code can create a helper; in Unity,
        /// VertexHelper has a public parameterless constructor.
        /// </summary>
        internal VertexHelper()
        {
        }

        public int currentVertCount => positions.Count;

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0)
        {
            positions.Add(position);
            colors.Add(color);
            uvs.Add(uv0);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            indices.Add(idx0);
            indices.Add(idx1);
            indices.Add(idx2);
        }

        public void Clear()
        {
            positions.Clear();
            colors.Clear();
            uvs.Clear();
            indices.Clear();
        }
    }

    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        // Graphics waiting for a mesh rebuild (Unity rebuilds them once per frame, before rendering).
        private static readonly List<Graphic> dirty = new List<Graphic>();

        private Color m_Color = Color.white;
        [NonSerialized]
        private bool verticesDirty = true;
        [NonSerialized]
        private VertexHelper m_Mesh;

        public Color color
        {
            get
            {
                return m_Color;
            }
            set
            {
                if (m_Color == value)
                    return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public bool raycastTarget { get; set; } = true;

        protected bool useLegacyMeshGeneration { get; set; } = true;

        internal Material material { get; set; }

        public RectTransform rectTransform
        {
            get
            {
                RectTransform rt = transform as RectTransform;
                return rt != null ? rt : GetComponent<RectTransform>();
            }
        }

        public Canvas canvas => GetComponentInParent<Canvas>();

        /// <summary>
        /// The rectangle is returned unchanged, whereas Unity snaps it to whole pixels with
        /// RectTransformUtility.PixelAdjustRect when the canvas is pixel perfect and not in world
        /// space.
        /// </summary>
        public Rect GetPixelAdjustedRect()
        {
            RectTransform rt = rectTransform;
            return rt != null ? rt.rect : new Rect(0f, 0f, 0f, 0f);
        }

        /// <summary>
        /// The graphic is queued even while it is inactive, whereas Unity returns at once from
        /// SetVerticesDirty when the graphic is not active.
        /// </summary>
        public virtual void SetVerticesDirty()
        {
            verticesDirty = true;
            if (!dirty.Contains(this))
                dirty.Add(this);
        }

        /// <summary>
        /// Only the vertices are marked here, whereas Unity's SetAllDirty also marks layout and
        /// material dirty.
        /// </summary>
        internal virtual void SetAllDirty()
        {
            SetVerticesDirty();
        }

        // Default mesh: one quad over the rectangle in the graphic's colour.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = GetPixelAdjustedRect();
            Color32 c = color;
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector4(0f, 0f, 0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector4(0f, 1f, 0f, 0f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector4(1f, 1f, 0f, 0f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector4(1f, 0f, 0f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        // The mesh as last built, rebuilt first if it is out of date.
        internal VertexHelper mesh
        {
            get
            {
                if (verticesDirty || m_Mesh == null)
                    Rebuild();
                return m_Mesh;
            }
        }

        internal void Rebuild()
        {
            verticesDirty = false;
            dirty.Remove(this);
            if (m_Mesh == null)
                m_Mesh = new VertexHelper();
            OnPopulateMesh(m_Mesh);
        }

        // Called by the player once per frame after LateUpdate: rebuilds the meshes of active dirty graphics.
        internal static void RebuildDirty()
        {
            foreach (Graphic g in dirty.ToArray())
            {
                if (g == null)
                {
                    dirty.Remove(g);
                    continue;
                }
                if (!g.IsActiveUI())
                    continue;
                try
                {
                    g.Rebuild();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetAllDirty();
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        private Sprite m_Sprite;

        public Sprite sprite
        {
            get
            {
                return m_Sprite;
            }
            set
            {
                if (m_Sprite == value)
                    return;
                m_Sprite = value;
                SetAllDirty();
            }
        }

        public bool preserveAspect { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        private Texture m_Texture;
        private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get
            {
                return m_Texture;
            }
            set
            {
                if (m_Texture == value)
                    return;
                m_Texture = value;
                SetAllDirty();
            }
        }

        public Rect uvRect
        {
            get
            {
                return m_UVRect;
            }
            set
            {
                m_UVRect = value;
                SetVerticesDirty();
            }
        }
    }
}
