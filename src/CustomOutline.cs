using UnityEngine;

// Outline of a tab; the top edge is left off while the tab is open onto its panel.
public class CustomOutline : MonoBehaviour
{
    public GameObject TopEdge;

    public bool OutlineTop
    {
        get { return TopEdge.activeSelf; }
        set { TopEdge.SetActive(value); }
    }
}
