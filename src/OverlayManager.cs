/*
 * Drives the map-overlay panel: it opens and closes the overlay tab from a toggle, shows a chosen
 * texture as a preview sprite, and pushes slider values to the grid's mesh, grid lines and overlay
 * image. Start finds the scene objects it needs and subscribes CloseOverlayTabs to left clicks on
 * the pen canvas, so clicking the drawing area hides the tab. It then starts with no preview and
 * the tab closed. The opacity handlers look up GridManager and SaveManager again when the cached
 * reference is missing, and flag unsaved changes after each adjustment.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class OverlayManager : MonoBehaviour
{
    private Toolbar tb;
    private GridManager grid;
    private PenCanvas penCanvas;
    /// <summary>
    /// Taken from the same GameObject, so OverlaySettings must sit beside this component.
    /// </summary>
    private OverlaySettings overlayScript;
    private SaveManager saveManager;

    [Header("")]
    public CustomToggle MapTabToggle;
    public GameObject OverlayTab;

    [Header("")]
    public Image OverlayViewer;
    public Button AddorRemoveOverlayBttn;

    [Header("")]
    public GameObject OverlayViewerPlaceholder;


    [Header("")]
    public float GridOpacity;
    public string gridType;
    public float ImageOpacity;

    [Header("")]
    public Slider GridSlider;
    
    [Header("")]
    public CustomSlider ImageScaleSlider; 
    public CustomSlider ImageOpacitySlider;
    public bool isoverlay;


    void Start()
    {
        tb = FindFirstObjectByType<Toolbar>();
        grid = FindFirstObjectByType<GridManager>();

        penCanvas = FindFirstObjectByType<PenCanvas>();
        penCanvas.OnPenCanvasLeftClickEvent += CloseOverlayTabs;


        overlayScript = GetComponent<OverlaySettings>();


        saveManager = FindFirstObjectByType<SaveManager>();

        OverlayViewer.sprite = null;

        CloseOverlayTabs();
    }

    public void MapOverlayToggled()
    {
        // Uses the tab's current visibility rather than the toggle's value, so the two cannot
        // drift apart.
        if(OverlayTab.activeSelf == true) CloseOverlayTabs();
        else OpenOverlayTab();
    }

    public void OpenOverlayTab()
    {
        OverlayTab.SetActive(true);
        // Runs after activation so OverlaySettings sets up its controls on a visible tab.
        overlayScript.InitComponents(); 

        MapTabToggle.gameObject.GetComponent<CustomOutline>().OutlineTop = false;
    }
    public void CloseOverlayTabs()
    {
        // Resets the toggle without raising its value-changed event, so closing does not
        // re-trigger toggle listeners.
        MapTabToggle.SetIsOnWithoutNotify(false);
        MapTabToggle.UpdateArrowRotation();
        OverlayTab.gameObject.SetActive(false);
        MapTabToggle.gameObject.GetComponent<CustomOutline>().OutlineTop = true;
    }

    public void InitialiseOverlay()
    {
        overlayScript.InitialiseOverlay();
    }

    public void SetOverlayViewer(Texture overlayTexture)
    {
        if (overlayTexture != null)
        {
            // The `as` cast yields null for textures that are not Texture2D, which Sprite.Create
            // cannot accept.
            Texture2D tex = overlayTexture as Texture2D;
            if (tex == null)
            {
                Debug.LogError("Overlay texture is not a Texture2D.");
                return;
            }
            // The sprite covers the whole texture with a centred pivot.
            Rect rect = new Rect(0, 0, tex.width, tex.height);
            Vector2 pivot = new Vector2(0.5f, 0.5f);
            Sprite mySprite = Sprite.Create(tex, rect, pivot);

            OverlayViewer.sprite = mySprite;
            grid = FindFirstObjectByType<GridManager>();

            isoverlay = true;
            // The placeholder stays hidden while a sprite is shown; Reset clears the sprite and
            // shows it again.
            OverlayViewerPlaceholder.SetActive(false);
        }
        else
        {
            Debug.LogError("Overlay texture is null.");
        }
    }



    public void Reset()
    {
        OverlayViewer.sprite = null;
        OverlayViewerPlaceholder.SetActive(true);
    }

    public void RemoveOverlay()
    {
        tb.RemoveReferenceImage();
    }

    public void UpdateGridOpacity()
    {
        if (!grid)
        {
            grid = FindFirstObjectByType<GridManager>(); 
        }

        // The preview image's alpha also follows the grid slider.
        Color col = OverlayViewer.GetComponent<Image>().color;
        col.a = GridSlider.value;
        OverlayViewer.GetComponent<Image>().color = col;

        if (grid != null)
        {
            MeshRenderer tilemapRenderer = grid.GetComponent<MeshRenderer>();

            GridOpacity = GridSlider.value;

            // Color is a struct, so the copy is edited and then assigned back to the material.
            Color tilemapcol = tilemapRenderer.material.color;
            tilemapcol.a = GridOpacity;
            tilemapRenderer.material.color = tilemapcol;


            // Grid lines fade in as the grid fades out: a slider value of 0.3 gives the mesh alpha
            // 0.3 and the lines alpha 0.7.
            float newLineOpacity = 1f - GridOpacity; 
                Color color = grid.GridLines.gameObject.GetComponent<Renderer>().material.color;
                color.a = newLineOpacity;
                grid.GridLines.gameObject.GetComponent<Renderer>().material.color = color;

                var lineRenderer = grid.GridLines.GetComponent<Renderer>();
                lineRenderer.material.color = color;

        }

        if (saveManager == null)
        {
            saveManager = FindFirstObjectByType<SaveManager>();
        }
        if (saveManager != null)
        {
            // Any opacity change counts as an edit to the drawing.
            saveManager.hasUnsavedChanges = true;
        }
    }

    public void UpdateImageOpacity(Slider slider)
    {
        if (!grid)
        {
            grid = FindFirstObjectByType<GridManager>(); 
        }
         if (grid != null)
        {
            // The overlay image alpha is taken from the slider passed in, not from a field.
            ImageOpacity = slider.value;

            Color col = grid.overlayImage.gameObject.GetComponent<RawImage>().color;
            col.a = ImageOpacity;
            grid.overlayImage.gameObject.GetComponent<RawImage>().color = col;
        }

        if (saveManager == null)
        {
            saveManager = FindFirstObjectByType<SaveManager>();
        }
        if (saveManager != null)
        {
            saveManager.hasUnsavedChanges = true;
        }
    }
}
