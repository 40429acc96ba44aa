/*
 * Places one arrow at the midpoint of each consecutive pair of non-null chambers in the parent
 * line, rotated to point from the earlier chamber to the later one, or back again when
 * flipDirection is set. UpdateArrows rebuilds from scratch, destroying the arrows it created
 * before; with isCreate off it only clears them.
 */
using System.Collections.Generic;
using UnityEngine;

public class ArrowLineRenderer : MonoBehaviour
{
    [Header("Arrows")]
    public GameObject ArrowPrefab;
    public bool flipDirection;
    public bool isCreate = true; // arrows shown

    private readonly List<GameObject> arrows = new List<GameObject>();

    public void UpdateArrows()
    {
        ClearArrows();
        if (!isCreate)
        {
            return;
        }

        List<ChamberProperties> dots = GetComponentInParent<lineController>().dots;
        for (int i = 0; i < dots.Count - 1; i++)
        {
            if (dots[i] == null || dots[i + 1] == null)
            {
                continue;
            }
            Vector3 from = dots[i].transform.position;
            Vector3 to = dots[i + 1].transform.position;
            // Swapping the ends turns the arrow by 180 degrees and leaves its midpoint unchanged.
            if (flipDirection)
            {
                Vector3 swap = from;
                from = to;
                to = swap;
            }
            from.z = 0f;
            to.z = 0f;
            float angle = Mathf.Atan2(to.y - from.y, to.x - from.x) * Mathf.Rad2Deg;
            arrows.Add(Instantiate(ArrowPrefab, (from + to) / 2f, Quaternion.Euler(0f, 0f, angle), transform));
        }
    }

    public void ClearArrows()
    {
        foreach (GameObject arrow in arrows)
        {
            Destroy(arrow);
        }
        arrows.Clear();
    }
}
