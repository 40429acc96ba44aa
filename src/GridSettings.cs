/*
 * Drives the grid options panel and passes each button or toggle press on to the scene's
 * GridManager, keeping its own status flags and button visuals in step with it. Each handler
 * fetches GridManager again with FindFirstObjectByType before using it. A size change writes size
 * into grid.SquaresY, rebuilds the squares, grid and points in that order, and scales the
 * ShapeTool anchor from the same size. A type change swaps the material and texture offset, resets
 * the overlay opacity and flips isSqaure/isDot, and RetreiveGridData reapplies whichever type the
 * grid currently reports.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class GridSettings : MonoBehaviour
{
    /// <summary>
    /// Cached GridManager reference; every handler reassigns it before use.
    /// </summary>
    GridManager grid;

    [Header("Status")]
    public bool GridStatus;
    public bool GridSnap;
    public bool GridGuide;

    [Header("")]
    public GameObject GridOptions;
    public CustomToggle GridTabToggle;

    [Header("Toggles")]
    public GameObject GridsnapToggle;
    public GameObject GridShowToggle;
    public GameObject GridGuideToggle;

    [Header("Buttons")]
    public GameObject Normalsize;
    public GameObject FineSize;

    public GameObject SquareType;
    public GameObject DotType;

    [Header("Colors")]
    public Color Selected;
    public Color Disabled;

    ShapeTool shapeTool;

    [Header("")]
    public TMP_InputField Height;
    public TMP_InputField Width;

    [Header("Materials")]
    public Material SquareGridMat;
    public Material DotGridMat;

    /// <summary>
    /// Copied into GridManager.SquaresY by ChangeGridsize; SetFineGrid sets 200 and SetNormalGrid
    /// sets 100.
    /// </summary>
    private float size = 200f; // default value

    [Header("")]
    public Color Toggleselected;
    public Color ToggleDeselected;

    public void Start()
    {
        // SetFineGrid runs first, so startup applies size 200 and shows Fine as selected; the
        // three flags are then set true directly, without calling GridManager.
        SetFineGrid();
        GridStatus = true;
        GridSnap = true;
        GridGuide = true;
    }

    public void GridTabToggled()
    {
        // The panel's visibility decides the direction: an open panel is closed, a closed one is
        // opened.
        if (GridOptions.activeSelf)
        {
            CloseGridTab();
            return;
        }

        OpenGridTab();
    }

    public void OpenGridTab()
    {
        GridOptions.SetActive(true);
        GridTabToggle.gameObject.GetComponent<CustomOutline>().OutlineTop = false; // Stops Grid tab from having an outline on the top
    }

    public void CloseGridTab()
    {
        GridOptions.SetActive(false);
        // SetIsOnWithoutNotify clears the toggle without raising its change callbacks, so the
        // arrow rotation is updated by an explicit call instead.
        GridTabToggle.SetIsOnWithoutNotify(false);
        GridTabToggle.UpdateArrowRotation();
        GridTabToggle.gameObject.GetComponent<CustomOutline>().OutlineTop = true; // Adds Grid tab back to have an outline on the top

    }

    public void SnapToggle()
    {
        grid = FindFirstObjectByType<GridManager>();
        // True means snapping is currently on, so this press turns it off.
        if (GridSnap) // TURN OFF SNAP
        {
            grid.SnapOFF();
            GridSnap = false;
            return;
        }

        grid.SnapOn();
        GridSnap = true;
    }

    public void ToggleGrid()
    {
        grid = FindFirstObjectByType<GridManager>();
        if (GridStatus)
        {
            // The target state goes into grid.GridState before ToggleGrid is called.
            grid.GridState = false;

            GridStatus = false;

            grid.ToggleGrid();

            // Hiding a square grid also clears the guide checkbox: child 0 (the empty box) is
            // shown, child 1 (the tick) is hidden, and GridGuide is set false.
            if (grid.isSqaure == true)
            {
                GameObject TickBox_B = GridGuideToggle.transform.GetChild(0).gameObject;
                GameObject Tick = GridGuideToggle.transform.GetChild(1).gameObject;

                TickBox_B.SetActive(true);
                Tick.SetActive(false);
                GridGuide = false;
            }
        }
        else
        {
            grid.GridState = true;
            GridStatus = true;

            grid.ToggleGrid();

            // On showing, the tick comes back only if the guide was cleared, the grid's GridLines
            // object is active and the grid is square; only the checkbox and the local flag
            // change.
            if (GridGuide == false && grid.GridLines.activeSelf == true && grid.isSqaure == true)
            {
                GridGuide = true;
                GameObject TickBox_B = GridGuideToggle.transform.GetChild(0).gameObject;
                GameObject Tick = GridGuideToggle.transform.GetChild(1).gameObject;

                TickBox_B.SetActive(false);
                Tick.SetActive(true);
            }
        }
    }

    public void ToggleGuide()
    {
        grid = FindFirstObjectByType<GridManager>();
        // Same pattern as the other toggles: the GridManager field and the local flag both receive
        // the new value, then ToggleGuide applies it.
        if (GridGuide)
        {
            grid.GridGuide = false;
            GridGuide = false;

            grid.ToggleGuide();
            return;
        }

        grid.GridGuide = true;
        GridGuide = true;
        grid.ToggleGuide();
    }

    public void SetNormalGrid()
    {
        size = 100;

        ChangeGridsize();
        // The selected size button is made non-interactable with a white label, and the other is
        // made interactable with a black label.
        Normalsize.GetComponent<Button>().interactable = false;

        FineSize.GetComponent<Button>().interactable = true;

        Normalsize.GetComponentInChildren<TextMeshProUGUI>().color = Color.white;
        FineSize.GetComponentInChildren<TextMeshProUGUI>().color = Color.black;

    }

    public void SetFineGrid()
    {
        size = 200;

        ChangeGridsize();

        Normalsize.GetComponent<Button>().interactable = true;
        FineSize.GetComponent<Button>().interactable = false;

        Normalsize.GetComponentInChildren<TextMeshProUGUI>().color = Color.black;
        FineSize.GetComponentInChildren<TextMeshProUGUI>().color = Color.white;
    }

    public void ChangeGridsize()
    {
        grid = FindFirstObjectByType<GridManager>();
        // With no GridManager yet, nothing happens. Otherwise the order is SquaresY,
        // SetGridSquares, UpdateGrid, AddGridPoints. The anchor is 0.04 × size: 200 gives 8, 100
        // gives 4.
        if (grid != null)
        {
            grid.SquaresY = size;
            grid.SetGridSquares();

            grid.UpdateGrid();

            grid.AddGridPoints();
            shapeTool = FindFirstObjectByType<ShapeTool>();
            shapeTool.AnchorFloat = 0.04f * size;
        }
    }

    public void SetSquareGrid()
    {
        // The same selected/unselected button pattern as the size buttons.
        SquareType.GetComponent<Button>().interactable = false;
        DotType.GetComponent<Button>().interactable = true;

        SquareType.GetComponentInChildren<TextMeshProUGUI>().color = Color.white;
        DotType.GetComponentInChildren<TextMeshProUGUI>().color = Color.black;

        grid = FindFirstObjectByType<GridManager>();

        grid.GridLines.gameObject.SetActive(true); // Show Snap Gridlines

        grid.mshrenderer.material = SquareGridMat; // Set Material

        grid.ApplyTextureOffset(GridManager.Offset_SquareGrid); // Apply texture offset
        OverlayManager Overlay = FindFirstObjectByType<OverlayManager>();
        if (Overlay != null)
        {
            // The overlay is optional. Its slider is set to 0.9 for a square grid (0 for dot) and
            // applied through UpdateGridOpacity; gridType records the type as a string.
            Overlay.GridSlider.value = 0.9f;
            Overlay.UpdateGridOpacity();
            Overlay.gridType = "Square";
        }

        grid.UpdateGrid();

        // The type flags are set after UpdateGrid, so UpdateGrid runs while they still describe
        // the previous type.
        grid.isSqaure = true;
        grid.isDot = false;
    }

    public void SetDotGrid()
    {
        SquareType.GetComponent<Button>().interactable = true;
        DotType.GetComponent<Button>().interactable = false;

        SquareType.GetComponentInChildren<TextMeshProUGUI>().color = Color.black;
        DotType.GetComponentInChildren<TextMeshProUGUI>().color = Color.white;

        grid = FindFirstObjectByType<GridManager>();

        grid.GridLines.gameObject.SetActive(false); // Hide Snap Gridlines

        grid.mshrenderer.material = DotGridMat; // Set Material

        grid.ApplyTextureOffset(GridManager.Offset_DotGrid); // Apply texture offset

        OverlayManager Overlay = FindFirstObjectByType<OverlayManager>();
        if (Overlay != null)
        {
            Overlay.GridSlider.value = 0f;
            Overlay.UpdateGridOpacity();
            Overlay.gridType = "Dot";
        }

        grid.UpdateGrid();
        grid.isSqaure = false;
        grid.isDot = true;
    }

    public void RetreiveGridData()
    {
        grid = FindFirstObjectByType<GridManager>();
        if (grid != null)
        {
            // Reapplies the grid's own type through the full setter, so buttons, material and
            // overlay opacity all match it; isSqaure false always selects dot.
            if (grid.isSqaure)
            {
                SetSquareGrid();
                return;
            }

            SetDotGrid();
        }
    }

}
