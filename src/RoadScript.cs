/*
 * Holds a code string and an enclosureParent reference for a road piece, with no behaviour of its
 * own.
 */
using UnityEngine;

public class RoadScript : MonoBehaviour
{
    public string code;
    public GameObject enclosureParent;
}
