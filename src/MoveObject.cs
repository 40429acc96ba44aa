using UnityEngine;

/// <summary>
/// Drags a UI object with the mouse and keeps it clamped inside Area's rectangle, recomputing that
/// rectangle when either transform moves.
/// </summary>
public class MoveObject : MonoBehaviour
{
    CursorManager cursorManager;

    [Header("")]
    public GameObject Area;
    Rect thisBounds;
    Rect areaBounds;
    Vector3 offset;
    Vector3 mousePos;

    private RectTransform thisRect;
    private RectTransform areaRectTransform;
    public bool isDragging;
    private PanScript panscript;
    DrainageTool draintool;

    void Start()
    {
        cursorManager = FindFirstObjectByType<CursorManager>();
        panscript = FindFirstObjectByType<PanScript>();
        if (Area != null)
        {
            areaRectTransform = Area.GetComponent<RectTransform>();
        }

        thisRect = GetComponent<RectTransform>();

        CalculateBounds();

        if(areaRectTransform != null)
        {
            // Forces the first Update to recompute bounds and then clear both hasChanged flags.
            areaRectTransform.hasChanged = true;
        }

        draintool = FindFirstObjectByType<DrainageTool>();
    }

    public void Drag(bool dragcursor)
    {
        panscript.InteractingObj = this.gameObject;
        if (dragcursor)
        {
            cursorManager.Move();
        }
        

        CalculateBounds(); // Ensure bounds are up-to-date

        isDragging = true;
        

        // Calculate the offset between the mouse position and the object's position
        offset = transform.position - mousePos;
    }

    public void Drop()
    {
        // The shared InteractingObj is released only if this object still holds it, leaving
        // another object's claim intact.
        if (panscript.InteractingObj == this.gameObject)
        {
            panscript.InteractingObj = null;
        }
        
        cursorManager.Default();
        isDragging = false; // Stop the dragging when the mouse is released
    }

    void Update()
    {
        // Get the mouse position in world space
        mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition); // Convert mouse position to world coordinates

        if (isDragging)
        {
            Vector3 newPosition = mousePos + offset;
            // Clamp the new position within the Area bounds
            newPosition.x = Mathf.Clamp(newPosition.x, areaBounds.xMin, areaBounds.xMax);
            newPosition.y = Mathf.Clamp(newPosition.y, areaBounds.yMin, areaBounds.yMax);

            transform.position = newPosition; // Move the object with the mouse, including the offset
        }


        if (areaRectTransform != null)
        {
            // Check if the RectTransform's position has changed
            if (areaRectTransform.hasChanged || thisRect.hasChanged)
            {
                // Recalculate the bounds if the position has changed
                CalculateBounds();

                // Reset the hasChanged flag
                areaRectTransform.hasChanged = false;
                thisRect.hasChanged = false;
            }
        }

        // A second clamp pass runs after the bounds may have been recomputed in this same frame.
        if (isDragging)
        {
            // Check if the object is within the new bounds
            if (!thisBounds.Contains(mousePos))
            {
                // Clamp the position within the new Area bounds if it goes out of bounds
                Vector3 newPosition = transform.position;
                newPosition.x = Mathf.Clamp(newPosition.x, areaBounds.xMin, areaBounds.xMax);
                newPosition.y = Mathf.Clamp(newPosition.y, areaBounds.yMin, areaBounds.yMax);
                transform.position = newPosition; // Update the object's position to stay within bounds
            }
        }
    }

    private void CalculateBounds()
    {
        // Get the world bounds of the RectTransform for the object
        thisBounds = GetWorldBounds(thisRect);

        // If Area is assigned, calculate its bounds as well
        if (areaRectTransform != null)
        {
            areaBounds = GetWorldBounds(areaRectTransform); // Get bounds based on the Area's RectTransform
        }
    }

    /// <summary>
    /// Returns the axis-aligned rectangle enclosing all four corners after each is converted with
    /// no camera. Min and max cover rotated rects; corners (10,20), (10,80), (60,80), (60,20) give
    /// Rect(10, 20, 50, 60).
    /// </summary>
    private Rect GetWorldBounds(RectTransform rectTransform)
    {
        // Get the world corners of the RectTransform
        Vector3[] worldCorners = new Vector3[4];
        rectTransform.GetWorldCorners(worldCorners); // Get world corners

        // Convert the corners to Vector2 for easy calculation
        Vector2[] corners = new Vector2[4];
        for (int i = 0; i < 4; i++)
        {
            corners[i] = RectTransformUtility.WorldToScreenPoint(null, worldCorners[i]); // Convert to screen space
        }

        // Calculate the bounds
        float xMin = Mathf.Min(corners[0].x, corners[1].x, corners[2].x, corners[3].x);
        float yMin = Mathf.Min(corners[0].y, corners[1].y, corners[2].y, corners[3].y);
        float xMax = Mathf.Max(corners[0].x, corners[1].x, corners[2].x, corners[3].x);
        float yMax = Mathf.Max(corners[0].y, corners[1].y, corners[2].y, corners[3].y);

        // Return the calculated bounds as a Rect
        return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
    }
}
