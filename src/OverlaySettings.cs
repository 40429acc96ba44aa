/*
 * Runs an edit mode for the overlay image. Entering it turns the camera background white, focuses
 * and then disables the pan script, hides the main toolbar UI and sizes the camera to the pan
 * object's rect; Done restores most of this. While editing, the image can be rotated in 90-degree
 * steps, flipped, scaled with a slider or reset, and each of these sets the save manager's
 * unsaved-changes flag. FitCenteredAspect sizes the image to fit its parent at the texture's
 * aspect ratio, allowing for sideways rotation, and then reapplies scale through SetScale. Flip
 * state lives in two booleans that both SetScale and the flip methods read to choose the sign of
 * each scale axis.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class OverlaySettings : MonoBehaviour
{
    private DrawingManager drawingManager;
    private PanScript panScript;
    private MessagePromptScript prompt;
    private Toolbar toolbar;
    private GridManager grid;
    private RawImageInput rawImageScript;
    private OverlayManager overlayManager;
    private SelectionManager selectionManager;
    private SaveManager saveManager;
    /// <summary>
    /// Last clamped slider value. 1 means the image at its fitted size with the full texture
    /// visible, and every refit or rotation sets it back to 1.
    /// </summary>
    private float currentScaleValue = 1f;
    
    public Camera cam;

    [Header("")]
    public bool isCustomOverlay;
    public bool isMaps;
    
    [Header("UI")]
    public GameObject MainToolsContent;
    /// <summary>
    /// Captured in Start so that Done can restore the colour that EditOverlayMode replaces with
    /// white.
    /// </summary>
    private Color defaultCamColour;
    /// <summary>
    /// SetScale multiplies each axis by -1 while its flag is set, so later scale changes keep the
    /// mirroring.
    /// </summary>
    public bool isFlippedHorizontally = false;
    public bool isFlippedVertically = false;
    
    void Start()
    {
        toolbar = FindFirstObjectByType<Toolbar>();
        drawingManager = FindFirstObjectByType<DrawingManager>();
        overlayManager = GetComponent<OverlayManager>();
        selectionManager = FindFirstObjectByType<SelectionManager>();
        saveManager = FindFirstObjectByType<SaveManager>();
        // Grid, pan script, prompt and rawImageScript are not looked up here; InitComponents or
        // EditOverlayMode fill them in.
        defaultCamColour = cam.backgroundColor;
    }
    
    /// <summary>
    /// Must run before InitialiseOverlay for that method to enable edit mode and the marker,
    /// because InitialiseOverlay skips both while rawImageScript is null.
    /// </summary>
    public void InitComponents()
    {
        grid = FindFirstObjectByType<GridManager>();
        rawImageScript = grid.overlayImage.GetComponent<RawImageInput>();
    }

    public void InitialiseOverlay()
    {
        currentScaleValue = 1.0f;
        overlayManager.ImageScaleSlider.SetValueAndUpdateText(1.0f);
        
        if (rawImageScript != null)
        {
            rawImageScript.isEdit = true;
            rawImageScript.marker.SetActive(true);
        }
        StartCoroutine(DelayedReset());
    }
    
    /// <summary>
    /// Defers ResetImage until the end of the second frame after the call, so the fit reads rect
    /// sizes as they stand then and not during this call.
    /// </summary>
    private IEnumerator DelayedReset()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        ResetImage();
    }

    /// <summary>
    /// References are looked up again on every call. Closing the tabs and switching off the
    /// selection tools always happen, but the camera, pan and UI changes run only when the drawing
    /// manager, pan script and prompt are all found.
    /// </summary>
    public void EditOverlayMode()
    {
        drawingManager = FindFirstObjectByType<DrawingManager>();
        panScript = FindFirstObjectByType<PanScript>();
        prompt = FindFirstObjectByType<MessagePromptScript>();
        grid = FindFirstObjectByType<GridManager>();
        rawImageScript = grid.overlayImage.GetComponent<RawImageInput>();
        
        overlayManager.CloseOverlayTabs();
        
        // Ensure selection mode is disabled when entering edit mode
        if (selectionManager != null)
        {
            selectionManager.is_selecttool = false;
            selectionManager.is_zoomtool = false;
            selectionManager.isSelectionMode = false;
        }
        
        if (drawingManager != null && panScript != null && prompt != null)
        {
            cam.backgroundColor = Color.white;
            panScript.FocusOn(drawingManager.overlayImage.gameObject);
            panScript.SetZoom(1000);
            panScript.enabled = false;

            // Lets the overlay image receive UI pointer events while editing; Done sets this back
            // to false.
            drawingManager.overlayImage.GetComponent<RawImage>().raycastTarget = true;
            hideMainUI();
            
            toolbar.ImageEditor.SetActive(true);
            
            rawImageScript.isEdit = true;
            rawImageScript.marker.SetActive(true);
            
            
            StartCoroutine(AdjustCameraSizeToFitRectTransform(panScript.gameObject.GetComponent<RectTransform>()));
            
            
        }
    }
    
    /// <summary>
    /// showMainUI reverses exactly these steps, and Done performs the same set of changes inline.
    /// </summary>
    public void hideMainUI()
    {
        MainToolsContent.SetActive(false);
        toolbar._textEditor.SetActive(false);
        toolbar.LayerTab.SetActive(false);
        toolbar.ToolsUI.SetActive(false);
        toolbar.ExportModeBttn.interactable = false;
        toolbar.ExportToImageBttn.interactable = false;
        toolbar.Footer.SetActive(false);
    }
    
    public void showMainUI()
    {
        MainToolsContent.SetActive(true);
        toolbar._textEditor.SetActive(true);
        toolbar.LayerTab.SetActive(true);
        toolbar.ToolsUI.SetActive(true);
            toolbar.ExportModeBttn.interactable = true;
            toolbar.ExportToImageBttn.interactable = true;
            toolbar.Footer.SetActive(true);
    }

    /// <summary>
    /// After 0.1 s, reads the target's world corners (0 bottom-left, 1 top-left, 3 bottom-right).
    /// It takes half the height plus 10% padding, raises that to half the height needed to fit the
    /// width at the camera's aspect, clamps the result and adds 100. Example: height 1600, width
    /// 4000, aspect 2 gives 880 against 1000, so 1000, which the clamp keeps, and the orthographic
    /// size becomes 1100.
    /// </summary>
    private IEnumerator AdjustCameraSizeToFitRectTransform(RectTransform target)
    {
        yield return new WaitForSeconds(0.1f);
        Vector3[] worldCorners = new Vector3[4];
        target.GetWorldCorners(worldCorners);
        
        float width = Vector3.Distance(worldCorners[0], worldCorners[3]); // Horizontal
        float height = Vector3.Distance(worldCorners[0], worldCorners[1]); // Vertical

        float paddingFactor = 1.1f;
        
        float requiredHalfHeight = (height / 2f) * paddingFactor;
        
        float aspect = cam.aspect; // width / height
        if (aspect > 1f) // Landscape
        {
            requiredHalfHeight = Mathf.Max(requiredHalfHeight, (width / aspect) / 2f);
        }
        else // Portrait
        {
            requiredHalfHeight = Mathf.Max(requiredHalfHeight, (width / aspect) / 2f);
        }
        
        float minOrthoSize = 1000f;
        float maxOrthoSize = 1500f;

        // Because of the clamp, the final orthographic size always lies between 1100 and 1600.
        requiredHalfHeight = Mathf.Clamp(requiredHalfHeight, minOrthoSize, maxOrthoSize);
        cam.orthographicSize = requiredHalfHeight + 100f;
        
    }
    
    /// <summary>
    /// Rotation is zeroed before FitCenteredAspect so the fit treats the image as upright. The flip
    /// flags are cleared too, so the SetScale call inside the fit produces a positive scale of 1.
    /// </summary>
    public void ResetImage()
    {
        drawingManager = FindFirstObjectByType<DrawingManager>();
        if (drawingManager == null) return;
        
        RawImage rawImage = drawingManager.overlayImage.GetComponent<RawImage>();
        RectTransform rectTransform = rawImage.rectTransform;

        if (rawImage == null || rectTransform == null)
            return;
        
        isFlippedHorizontally = false;
        isFlippedVertically = false;
        
        rawImage.uvRect = new Rect(0f, 0f, 1f, 1f);
        rectTransform.localScale = Vector3.one;
        rectTransform.rotation = Quaternion.Euler(0f, 0f, 0f);

        FitCenteredAspect(rawImage);

        currentScaleValue = 1f;
        overlayManager.ImageScaleSlider.SetValueAndUpdateText(1f);

        if (saveManager == null) saveManager = FindFirstObjectByType<SaveManager>();
        if (saveManager != null) saveManager.hasUnsavedChanges = true;
    }

    /// <summary>
    /// Returns unchanged if the image has no RectTransform parent or no texture. Example: a
    /// 1600x900 parent (aspect 1.78) and a 1000x2000 texture (aspect 0.5) give a height-bound fit
    /// of 450x900. Turned 90 degrees, the aspect becomes 2, which fits by width to 1600x800, and
    /// the stored sizeDelta is swapped to 800x1600.
    /// </summary>
    public void FitCenteredAspect(RawImage rawImage)
    {
        RectTransform rt = rawImage.rectTransform;
        RectTransform parent = rt.parent as RectTransform;

        if (parent == null || rawImage.texture == null)
            return;

        // === Step 1: Anchor & Pivot ===
        rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot = new Vector2(0.5f, 0.5f);

        // === Step 2: Parent and Rotation ===
        float parentW = parent.rect.width;
        float parentH = parent.rect.height;
        // eulerAngles.z is already in [0, 360), and a 1-degree tolerance counts angles near 90 or
        // 270 as sideways.
        float rotZ = rt.eulerAngles.z % 360f;
        bool isSideways = Mathf.Abs(rotZ - 90f) < 1f || Mathf.Abs(rotZ - 270f) < 1f;

        // === Step 3: Texture Aspect ===
        float texW = rawImage.texture.width;
        float texH = rawImage.texture.height;

        float texAspect = isSideways ? (texH / texW) : (texW / texH);

        // === Step 4: Fit inside parent ===
        float width, height;
        if ((parentW / parentH) > texAspect)
        {
            // Parent is wider → fit by height
            height = parentH;
            width = parentH * texAspect;
        }
        else
        {
            // Parent is taller → fit by width
            width = parentW;
            height = parentW / texAspect;
        }

        // === Step 5: Apply fitted size ===
        float rawFitW = isSideways ? height : width;
        float rawFitH = isSideways ? width : height;
        rt.sizeDelta = new Vector2(rawFitW, rawFitH);
        rt.anchoredPosition = Vector2.zero;

        // === Step 6: Reset Slider ===
        overlayManager.ImageScaleSlider.SetValueWithoutNotify(1f);
        currentScaleValue = 1f;
        SetScale(overlayManager.ImageScaleSlider);
    }
    
    /// <summary>
    /// Values up to 1 shrink the whole image: scale is lerped from 0.05 at minValue to 1 at 1.
    /// Values above 1 keep the scale at ±1 and show a square UV window shrinking from 1 to 0.2 at
    /// maxValue. Example: with maxValue 3, a value of 2 gives a window of 0.6, which from a full
    /// rect centred at 0.5 starts at 0.2.
    /// </summary>
    public void SetScale(CustomSlider slider)
    {
        float sliderValue = slider.value;
        currentScaleValue = Mathf.Clamp(sliderValue, slider.minValue, slider.maxValue);
        
        RawImage rawImage = drawingManager.overlayImage.GetComponent<RawImage>();
        RectTransform rt = rawImage.rectTransform;
        float flipX = isFlippedHorizontally ? -1f : 1f;
        float flipY = isFlippedVertically ? -1f : 1f;

        if (currentScaleValue <= 1f)
        {
            float tZoomOut = (currentScaleValue - slider.minValue) / (1f - slider.minValue);
            float scale = Mathf.Lerp(0.05f, 1f, tZoomOut);
            
            rt.localScale = new Vector3(flipX * scale, flipY * scale, 1f);
            rawImage.uvRect = new Rect(0, 0, 1, 1);
        }
        else
        {
            rt.localScale = new Vector3(flipX, flipY, 1f);
            
            float tZoomIn = (currentScaleValue - 1f) / (slider.maxValue - 1f);
            float scaleLevel = Mathf.Lerp(1f, 0.2f, tZoomIn);

            // The centre is taken from the current uvRect so that repeated zooming keeps the same
            // point in view. The clamps stop the window from leaving the 0 to 1 texture range.
            Rect originalUVRect = rawImage.uvRect;
            float uvCenterX = originalUVRect.x + (originalUVRect.width * 0.5f);
            float uvCenterY = originalUVRect.y + (originalUVRect.height * 0.5f);

            float newX = Mathf.Clamp(uvCenterX - (scaleLevel * 0.5f), 0f, 1f - scaleLevel);
            float newY = Mathf.Clamp(uvCenterY - (scaleLevel * 0.5f), 0f, 1f - scaleLevel);

            rawImage.uvRect = new Rect(newX, newY, scaleLevel, scaleLevel);
        }

        if (saveManager == null)
            saveManager = FindFirstObjectByType<SaveManager>();

        if (saveManager != null)
            saveManager.hasUnsavedChanges = true;
        
    }
    
    /// <summary>
    /// Clears zoom and UV first, so the refit after the 90-degree turn starts from the full,
    /// unzoomed image. The refit then swaps the fitted dimensions.
    /// </summary>
    public void RotateLeft()
    {
        drawingManager = FindFirstObjectByType<DrawingManager>();

        RawImage rawImage = drawingManager.overlayImage.GetComponent<RawImage>();
        Transform t = rawImage.rectTransform;
        
        // === Reset slider ===
        currentScaleValue = 1f;
        overlayManager.ImageScaleSlider.SetValueAndUpdateText(1f);
        
        // === Reset UV Rect ===
        rawImage.uvRect = new Rect(0, 0, 1, 1);
        
        t.Rotate(0f, 0f, 90f);
        FitCenteredAspect(rawImage);
        
        if (saveManager == null)
            saveManager = FindFirstObjectByType<SaveManager>();

        if (saveManager != null)
            saveManager.hasUnsavedChanges = true;
    }

    /// <summary>
    /// Same sequence as RotateLeft, turning -90 degrees about z.
    /// </summary>
    public void RotateRight()
    {
        drawingManager = FindFirstObjectByType<DrawingManager>();

        RawImage rawImage = drawingManager.overlayImage.GetComponent<RawImage>();
        Transform t = rawImage.rectTransform;
        
        currentScaleValue = 1f;
        overlayManager.ImageScaleSlider.SetValueAndUpdateText(1f);
        
        // === Reset UV Rect ===
        rawImage.uvRect = new Rect(0, 0, 1, 1);

        t.Rotate(0f, 0f, -90f);
        FitCenteredAspect(rawImage);
        
        if (saveManager == null)
            saveManager = FindFirstObjectByType<SaveManager>();

        if (saveManager != null)
            saveManager.hasUnsavedChanges = true;
    }
    
    /// <summary>
    /// Rebuilds both axis signs from the flags using absolute values, so the magnitude set by
    /// SetScale survives and flipping twice restores the original.
    /// </summary>
    public void FlipHorizontal()
    {
        drawingManager = FindFirstObjectByType<DrawingManager>();
        RectTransform transform = drawingManager.overlayImage.GetComponent<RectTransform>();
        
        if (transform == null)
            return;
            
        isFlippedHorizontally = !isFlippedHorizontally;
        
        transform.localScale = new Vector3(
            isFlippedHorizontally ? -Mathf.Abs(transform.localScale.x) : Mathf.Abs(transform.localScale.x),
            isFlippedVertically ? -Mathf.Abs(transform.localScale.y) : Mathf.Abs(transform.localScale.y),
            transform.localScale.z
        );

        if (saveManager == null)
            saveManager = FindFirstObjectByType<SaveManager>();

        if (saveManager != null)
            saveManager.hasUnsavedChanges = true;
    }
    
    /// <summary>
    /// Mirror of FlipHorizontal for the y axis; x is rewritten from its own flag, so it is
    /// unchanged.
    /// </summary>
    public void FlipVertical()
    {
        drawingManager = FindFirstObjectByType<DrawingManager>();
        RectTransform transform = drawingManager.overlayImage.GetComponent<RectTransform>();
        
        if (transform == null)
            return;
            
        isFlippedVertically = !isFlippedVertically;
        
        transform.localScale = new Vector3(
            isFlippedHorizontally ? -Mathf.Abs(transform.localScale.x) : Mathf.Abs(transform.localScale.x),
            isFlippedVertically ? -Mathf.Abs(transform.localScale.y) : Mathf.Abs(transform.localScale.y),
            transform.localScale.z
        );

        if (saveManager == null)
            saveManager = FindFirstObjectByType<SaveManager>();

        if (saveManager != null)
            saveManager.hasUnsavedChanges = true;
    }

    /// <summary>
    /// Leaves edit mode. The pan script is looked up if it was never cached, the select tool is
    /// re-entered and the UI hidden by hideMainUI is shown again. The marker is hidden and isEdit
    /// cleared only if rawImageScript was set.
    /// </summary>
    public void Done()
    {
        if (cam != null)
        {
            cam.backgroundColor = defaultCamColour;
        }

        if (drawingManager != null)
        {
            drawingManager.overlayImage.GetComponent<RawImage>().raycastTarget = false;
        }
        
        if (panScript == null)
            panScript = FindFirstObjectByType<PanScript>();
        
        panScript.enabled = true;
        
        if (selectionManager != null)
        {
            selectionManager.SelectTool();
        }
        
        MainToolsContent.SetActive(true);
        toolbar.ToolsUI.SetActive(true);
        toolbar.ExportModeBttn.interactable = true;
        toolbar.ExportToImageBttn.interactable = true;
        toolbar.Footer.SetActive(true);
        toolbar._textEditor.SetActive(true);
        toolbar.LayerTab.SetActive(true);
        
        if (rawImageScript != null)
        {
            rawImageScript.isEdit = false;
            if (rawImageScript.marker != null)
            {
                rawImageScript.marker.SetActive(false);
            }
        }
    }

}
