/*
 * Lets the left mouse button drag an object in world space while keeping it inside Area's
 * rectangle. BeginDrag records the gap between the object and the pointer. Update then moves the
 * object by that gap each frame and clamps it to Area's corners. Releasing the button ends the
 * drag and flags the drawing as changed.
 */
using UnityEngine;

public class DragScriptWorld : MonoBehaviour
{
    [Header("")]
    public GameObject Area; // the region the label stays in

    private bool isDragging;
    private Vector3 offset;
    private SaveManager saveManager;

    public void Start()
    {
        saveManager = FindFirstObjectByType<SaveManager>();
    }

    // Pointer down on the label (event trigger): only the left button drags it.
    public void BeginDrag()
    {
        if (!Input.GetMouseButtonDown(0))
        {
            return;
        }
        isDragging = true;
        // Keeping this offset stops the object jumping so that its pivot sits under the pointer.
        offset = transform.position - GetMousePosition();
    }

    public void EndDrag()
    {
        isDragging = false;
        saveManager.hasUnsavedChanges = true;
    }

    public void Update()
    {
        if (!isDragging)
        {
            return;
        }
        if (Input.GetMouseButtonUp(0))
        {
            EndDrag();
            return;
        }

        Vector3[] corners = new Vector3[4];
        Area.GetComponent<RectTransform>().GetWorldCorners(corners);
        // Corners 0 and 2 are opposite corners; Min and Max keep the bounds ordered even when Area
        // is flipped.
        float minX = Mathf.Min(corners[0].x, corners[2].x);
        float maxX = Mathf.Max(corners[0].x, corners[2].x);
        float minY = Mathf.Min(corners[0].y, corners[2].y);
        float maxY = Mathf.Max(corners[0].y, corners[2].y);

        Vector3 target = GetMousePosition() + offset;
        target.x = Mathf.Clamp(target.x, minX, maxX);
        target.y = Mathf.Clamp(target.y, minY, maxY);
        transform.position = target;
    }

    private Vector3 GetMousePosition()
    {
        Vector3 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        mousePosition.z = 0f;
        return mousePosition;
    }
}
