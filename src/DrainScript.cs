using UnityEngine;

public class DrainScript : MonoBehaviour
{
    [Header("Aco Drain")]
    public GameObject ScalePoints; // scale handles, shown while the drain is selected
    public GameObject Point; // the connection point the pipe starts from

    public ChamberProperties Dot => Point.GetComponent<ChamberProperties>();
}
