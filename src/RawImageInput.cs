/*
 * Pans and zooms a RawImage while isEdit is set. Panning shifts the image's uvRect, so it only
 * works once the image is zoomed in and uvRect is smaller than 1 in width or height. Zooming reads
 * the scroll wheel and moves the overlay manager's scale slider, at a speed that depends on the
 * slider's current value. The new scale is then applied through OverlaySettings. The public
 * begin/end drag and hover methods only set the flags that Update reads.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RawImageInput : MonoBehaviour
{
    [Header("Pan Sensitivity")]
    private float panSensitivity = 2f; // Multiplier for drag panning

    [Header("Zoom Sensitivity")]
    public float zoomSensitivity = 0.4f; // Overall multiplier for scroll input
    
    [Header("Cursor Settings")]
    public Texture2D dragCursor; // Assign your custom hand cursor texture here

    public Vector2 dragHotspot = new Vector2(16, 16); // The "active" point of the cursor 

    private RawImage rawImage;
    private Vector2 lastMousePosition;
    private bool isDragging;
    private GridManager grid;
    private OverlayManager overlayManager;
    private OverlaySettings overlaySettings;
    public bool isEdit;
    private bool isHovering;

    [Header("Marker")]
    public GameObject marker;

    void Start()
    {
        grid = FindFirstObjectByType<GridManager>();
        overlayManager = FindFirstObjectByType<OverlayManager>();
        overlaySettings = FindFirstObjectByType<OverlaySettings>();
        rawImage = GetComponent<RawImage>();

        // Without a RawImage every handler would fail, so the component disables itself and Update
        // stops running.
        if (rawImage == null)
        {
            Debug.LogError("No RawImage component found on this GameObject.");
            enabled = false;
        }
    }

    void Update()
    {
        if (isEdit)
        {
            if (isDragging && IsZoomed()) HandleDragging();
            HandleZooming();
        }
    }

    public void OnBeginDrag()
    {
        isDragging = true;
        Vector2 localPoint;
        // A null camera is what RectTransformUtility expects for a screen-space overlay canvas.
        // Storing the start point now keeps the first dragged frame from jumping.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rawImage.rectTransform, Input.mousePosition, null, out localPoint);
        lastMousePosition = localPoint;
        
        // Change the cursor icon when dragging starts
        if (dragCursor != null)
        {
            Cursor.SetCursor(dragCursor, dragHotspot, CursorMode.Auto);
        }
    }

    public void OnEndDrag()
    {
        isDragging = false;
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }

    public void OnHover()
    {
        if (isEdit && IsZoomed())
        {
            isHovering = true;
        }
    }

    public void OnHoverExit()
    {
        if (isEdit)
        {
            if (isHovering) isHovering = false;
        }
    }

    /// <summary>
    /// The pointer's movement in local units, divided by the rect size, gives a fraction of the
    /// image. Multiplying by uvRect.width scales it to the visible window, and panSensitivity (2)
    /// then doubles it. For example, a 400-wide rect at uv width 0.5 dragged 40 units right gives
    /// 0.1 × 0.5 × 2 = 0.1. Subtracting that from x moves the content along with the cursor.
    /// </summary>
    private void HandleDragging()
    {
        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rawImage.rectTransform, Input.mousePosition, null, out localPoint);
        Vector2 delta = localPoint - lastMousePosition;
        lastMousePosition = localPoint;

        Vector2 imageSize = rawImage.rectTransform.rect.size;
        Vector2 deltaUV = new Vector2(delta.x / imageSize.x, delta.y / imageSize.y) * rawImage.uvRect.width * panSensitivity;

        // Create a new Rect to modify the uvRect
        Rect newUVRect = rawImage.uvRect;
        // Clamping to [0, 1 − width] keeps the visible window inside the texture, so no area
        // outside the image is shown.
        newUVRect.x = Mathf.Clamp(newUVRect.x - deltaUV.x, 0f, 1f - newUVRect.width);
        newUVRect.y = Mathf.Clamp(newUVRect.y - deltaUV.y, 0f, 1f - newUVRect.height);

        // Apply the modified Rect back
        rawImage.uvRect = newUVRect;
    }

    private void HandleZooming()
    {
        var scroll = Input.GetAxis("Mouse ScrollWheel");
        if (Mathf.Approximately(scroll, 0)) return;

        var slider = overlayManager.ImageScaleSlider;
        float currentValue = slider.value;
        
        float t; // Interpolation factor
        float dynamicZoomMultiplier;

        // First interval: 1 to 2.5 -> zoom speed multiplier from 1.2 to 4
        if (currentValue <= 1f) // Handle cases at 1 or below
        {
            t = 0;
            dynamicZoomMultiplier = 0.5f;
        }
        else if (currentValue <= 2.5f)
        {
            // Between 1 and 2.5 the multiplier rises linearly from 1.2 to 4. For example, 1.75
            // gives t = 0.5 and a multiplier of 2.6, so a scroll of 0.1 moves the value by 0.1 ×
            // 0.4 × 2.6 = 0.104.
            t = Mathf.InverseLerp(1f, 2.5f, currentValue); // Normalize 1-2.5 to 0-1
            dynamicZoomMultiplier = Mathf.Lerp(1.2f, 4f, t);
        }
        // Second interval: 2.5 to maxValue -> zoom speed multiplier from 2.5 down to 1
        else
        {
            // Just above 2.5 the multiplier falls from 4 to 2.5, then declines linearly to 1 at
            // the slider's maximum.
            t = Mathf.InverseLerp(2.5f, slider.maxValue, currentValue); // Normalize 2.5-maxValue to 0-1
            dynamicZoomMultiplier = Mathf.Lerp(2.5f, 1f, t);
        }

        // The result is clamped to the slider's own range, so scrolling past either end holds at
        // the limit.
        float newValue = Mathf.Clamp(currentValue + scroll * zoomSensitivity * dynamicZoomMultiplier, slider.minValue, slider.maxValue);

        slider.SetValueAndUpdateText(newValue, false);
        overlaySettings.SetScale(slider);
    }

    /// <summary>
    /// Rounds to one decimal place. For example, 2.46 × 10 = 24.6 rounds to 25, which gives 2.5.
    /// </summary>
    private float RoundToNearestTenth(float value)
    {
        return Mathf.Round(value * 10f) / 10f;
    }

    /// <summary>
    /// An uvRect covering the full texture in both axes counts as not zoomed, and in that state
    /// drag panning and hover are ignored.
    /// </summary>
    private bool IsZoomed()
    {
        return rawImage.uvRect.width < 1f || rawImage.uvRect.height < 1f;
    }
}
