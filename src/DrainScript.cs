using UnityEngine;

// An ACO channel drain: the scalable drain body and its connection point, which carries the chamber properties.
public class DrainScript : MonoBehaviour
{
    [Header("Aco Drain")]
    public GameObject ScalePoints; // scale handles, shown while the drain is selected
    public GameObject Point; // the connection point the pipe starts from

    public ChamberProperties Dot => Point.GetComponent<ChamberProperties>();
}
