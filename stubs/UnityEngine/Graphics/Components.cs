// Stand-in for the Unity engine: Animator, Grid, CanvasRenderer and ICanvasRaycastFilter (only the members DrainPlan calls).
namespace UnityEngine
{
    // Remembers the state it was told to play; there are no animation clips.
    public class Animator : Behaviour
    {
        internal string currentState;
        internal int playCount;

        public void Play(string stateName)
        {
            currentState = stateName;
            playCount++;
        }
    }

    public class Grid : Behaviour
    {
    }

    public class CanvasRenderer : Component
    {
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }
}
