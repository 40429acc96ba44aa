// Stand-in for the Unity engine: Rendering.SortingGroup (only the members DrainPlan calls).
namespace UnityEngine.Rendering
{
    public class SortingGroup : Behaviour
    {
        public int sortingOrder { get; set; }

        public string sortingLayerName { get; set; } = "Default";
    }
}
