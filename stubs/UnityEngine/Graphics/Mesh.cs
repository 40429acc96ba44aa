// Stand-in for the Unity engine: Mesh and MeshFilter (only the members DrainPlan calls; nothing is drawn).
namespace UnityEngine
{
    // The vertices and the triangles (three vertex indices each) of a mesh.
    public class Mesh : Object
    {
        /// <summary>
        /// Returns the stored array itself, whereas Unity's vertices getter returns a copy.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];

        public int[] triangles { get; set; } = new int[0];
    }

    // The mesh that the MeshRenderer on the same object draws.
    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }
}
