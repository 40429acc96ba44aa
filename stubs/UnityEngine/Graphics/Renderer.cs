// Stand-in for the Unity engine: Renderer, MeshRenderer and LineRenderer (only the members DrainPlan calls; nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material shared;
        private bool ownsMaterial;

        public bool enabled { get; set; } = true;

        // Reading gives this renderer its own copy of the shared material the first time, as in Unity.
        public Material material
        {
            get
            {
                if (!ownsMaterial && !ReferenceEquals(shared, null))
                {
                    shared = new Material(shared);
                    ownsMaterial = true;
                }
                return shared;
            }
            set
            {
                shared = value;
                ownsMaterial = true;
            }
        }

        // The material as assigned (a prefab's material, shared between renderers until one reads .material).
        internal Material sharedMaterial
        {
            get { return shared; }
            set
            {
                shared = value;
                ownsMaterial = false;
            }
        }

        internal int sortingOrder;
        internal string sortingLayerName = "Default";
    }

    public class MeshRenderer : Renderer
    {
    }

    // Keeps the line's points, colours and widths; the stand-in draws nothing.
    public class LineRenderer : Renderer
    {
        private readonly List<Vector3> positions = new List<Vector3>();

        public Color startColor { get; set; } = Color.white;

        public Color endColor { get; set; } = Color.white;

        // The widths at the ends; the drawn width is these times widthMultiplier.
        public float startWidth { get; set; } = 1f;

        public float endWidth { get; set; } = 1f;

        public float widthMultiplier { get; set; } = 1f;

        // Growing adds points at the origin; shrinking drops the last ones.
        public int positionCount
        {
            get { return positions.Count; }
            set
            {
                int count = Math.Max(0, value);
                if (count < positions.Count)
                {
                    positions.RemoveRange(count, positions.Count - count);
                }
                while (positions.Count < count)
                {
                    positions.Add(Vector3.zero);
                }
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= positions.Count)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= positions.Count)
            {
                Debug.LogError("LineRenderer.GetPosition index out of bounds!");
                return Vector3.zero;
            }
            return positions[index];
        }

        // Sets the first positionCount points (no more than the array holds); the count does not change.
        public void SetPositions(Vector3[] positions)
        {
            if (positions == null)
            {
                throw new ArgumentNullException(nameof(positions));
            }
            int count = Math.Min(positions.Length, this.positions.Count);
            for (int i = 0; i < count; i++)
            {
                this.positions[i] = positions[i];
            }
        }

        // Copies as many points as fit and returns how many were copied.
        public int GetPositions(Vector3[] positions)
        {
            if (positions == null)
            {
                throw new ArgumentNullException(nameof(positions));
            }
            int count = Math.Min(positions.Length, this.positions.Count);
            for (int i = 0; i < count; i++)
            {
                positions[i] = this.positions[i];
            }
            return count;
        }
    }
}
