using UnityEngine;

// A placed road piece (tagged "Road") and its enclosure
public class RoadScript : MonoBehaviour
{
    public string code;
    public GameObject enclosureParent;
}
