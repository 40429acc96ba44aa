/*
 * Shows or hides the top edge object through the OutlineTop property.
 */
using UnityEngine;

public class CustomOutline : MonoBehaviour
{
    public GameObject TopEdge;

    public bool OutlineTop
    {
        get { return TopEdge.activeSelf; }
        set { TopEdge.SetActive(value); }
    }
}
