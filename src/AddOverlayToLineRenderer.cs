/*
 * Keeps one overlay and one label for each consecutive chamber pair of the parent lineController,
 * in step with the line. UpdateOverlays walks the pairs and finds or creates each label under the
 * line's ReferenceParent and each overlay under this object. It binds the two to each other
 * through BindedOverlay and BindedRef and lays both out with Place. It then calls CleanUp, which
 * destroys labels and overlays whose pair is no longer consecutive. Clear only hides overlays, so
 * the next update reuses them with their bindings.
 */
using System.Collections.Generic;
using UnityEngine;

public class AddOverlayToLineRenderer : MonoBehaviour
{
    [Header("Prefabs")]
    public GameObject OverlayPrefab;
    public GameObject refprefab;

    // Shows an overlay and a label on every segment, creating the missing ones, then removes the left-overs.
    public void UpdateOverlays()
    {
        lineController line = GetComponentInParent<lineController>();
        // With fewer than two dots the loop does nothing, and CleanUp then removes every label and
        // overlay.
        for (int i = 0; i < line.dots.Count - 1; i++)
        {
            ChamberProperties dot1 = line.dots[i];
            ChamberProperties dot2 = line.dots[i + 1];
            // A destroyed chamber compares equal to null, so its segments get nothing here and
            // CleanUp removes their old label and overlay.
            if (dot1 == null || dot2 == null)
            {
                continue;
            }

            ReferenceScript reference = FindReference(line, dot1, dot2);
            if (reference == null)
            {
                GameObject refobj = Instantiate(refprefab, dot1.transform.position, Quaternion.identity, line.ReferenceParent);
                // The name joins both chamber codes as "code1>code2"; FindReference uses this name
                // to match loaded labels that have no chambers bound yet.
                refobj.name = SegmentName(dot1, dot2);
                reference = refobj.GetComponent<ReferenceScript>();
                reference.dot1 = dot1.gameObject;
                reference.dot2 = dot2.gameObject;
            }

            OverlayLine overlay;
            // An overlay is reused only if it is bound to this label and is a child of this
            // object; otherwise a new one is made and bound both ways.
            if (reference.BindedOverlay != null && reference.BindedOverlay.transform.parent == transform)
            {
                overlay = reference.BindedOverlay.GetComponent<OverlayLine>();
            }
            else
            {
                overlay = Instantiate(OverlayPrefab, dot1.transform.position, Quaternion.identity, transform).GetComponent<OverlayLine>();
                overlay.BindedRef = reference.gameObject;
                reference.BindedOverlay = overlay.gameObject;
            }
            // Reactivates an overlay hidden by Clear.
            overlay.gameObject.SetActive(true);
            Place(overlay, reference, dot1.transform.position, dot2.transform.position);
        }
        CleanUp();
    }

    // Hides the overlays until the next UpdateOverlays.
    public void Clear()
    {
        foreach (Transform child in transform)
        {
            if (child.GetComponent<OverlayLine>() != null)
            {
                child.gameObject.SetActive(false);
            }
        }
    }

    // Removes the overlays and labels whose segment is no longer in the line.
    public void CleanUp()
    {
        lineController line = GetComponentInParent<lineController>();
        if (line == null)
        {
            return;
        }
        List<GameObject> leftovers = new List<GameObject>();
        foreach (Transform child in line.ReferenceParent)
        {
            ReferenceScript reference = child.GetComponent<ReferenceScript>();
            // A label whose dot1 is still null never matches, so loaded labels that FindReference
            // did not claim are destroyed.
            if (reference != null && !IsSegment(line, reference.dot1, reference.dot2))
            {
                leftovers.Add(child.gameObject);
            }
        }
        foreach (Transform child in transform)
        {
            OverlayLine overlay = child.GetComponent<OverlayLine>();
            if (overlay == null)
            {
                continue;
            }
            ReferenceScript reference = overlay.BindedRef != null ? overlay.BindedRef.GetComponent<ReferenceScript>() : null;
            // An overlay is also removed if its label has been bound to another overlay.
            if (reference == null || reference.BindedOverlay != child.gameObject || !IsSegment(line, reference.dot1, reference.dot2))
            {
                leftovers.Add(child.gameObject);
            }
        }
        foreach (GameObject leftover in leftovers)
        {
            Destroy(leftover);
        }
    }

    // True when dot1 is followed by dot2 in the line.
    public static bool IsSegment(lineController line, GameObject dot1, GameObject dot2)
    {
        // Direction counts: with dots A, B, C, the pair (A, B) is a segment but (B, A) and (A, C)
        // are not.
        for (int i = 0; i < line.dots.Count - 1; i++)
        {
            if (line.dots[i] != null && line.dots[i + 1] != null && line.dots[i].gameObject == dot1 && line.dots[i + 1].gameObject == dot2)
            {
                return true;
            }
        }
        return false;
    }

    private static string SegmentName(ChamberProperties dot1, ChamberProperties dot2)
    {
        return dot1.code + ">" + dot2.code;
    }

    // The segment's label: one already bound to the two chambers, or a loaded one named after them.
    private static ReferenceScript FindReference(lineController line, ChamberProperties dot1, ChamberProperties dot2)
    {
        ReferenceScript named = null;
        foreach (Transform child in line.ReferenceParent)
        {
            ReferenceScript reference = child.GetComponent<ReferenceScript>();
            if (reference == null)
            {
                continue;
            }
            // An exact binding returns at once; a name match is only remembered, the last one seen
            // wins, and it is bound to the chambers after the loop.
            if (reference.dot1 == dot1.gameObject && reference.dot2 == dot2.gameObject)
            {
                return reference;
            }
            if (reference.dot1 == null && child.name == SegmentName(dot1, dot2))
            {
                named = reference;
            }
        }
        if (named != null)
        {
            named.dot1 = dot1.gameObject;
            named.dot2 = dot2.gameObject;
        }
        return named;
    }

    // Lays the overlay along the segment and centres the label on it, kept upright.
    private static void Place(OverlayLine overlay, ReferenceScript reference, Vector3 start, Vector3 end)
    {
        // Depth is dropped so the midpoint, angle and length are all taken in the x-y plane.
        start.z = 0f;
        end.z = 0f;
        Vector3 middle = (start + end) / 2f;
        float angle = Mathf.Atan2(end.y - start.y, end.x - start.x) * Mathf.Rad2Deg;

        overlay.transform.position = middle;
        overlay.transform.rotation = Quaternion.Euler(0f, 0f, angle);
        RectTransform rect = overlay.GetComponent<RectTransform>();
        rect.sizeDelta = new Vector2(Vector3.Distance(start, end), rect.sizeDelta.y);

        // A segment from (0,0) to (-4,0) has angle 180, which becomes 360, so the label reads as
        // if at 0; exactly ±90 stays as it is.
        if (angle > 90f || angle < -90f)
        {
            angle += 180f;
        }
        reference.transform.position = middle;
        reference.transform.rotation = Quaternion.Euler(0f, 0f, angle);
        reference.SetAreaSize();
    }
}
