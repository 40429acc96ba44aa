using UnityEngine;

// Scene anchor for the drawing's chambers; the save routine looks it up.
public class ChambersManager : MonoBehaviour
{
}
