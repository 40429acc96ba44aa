/*
 * Builds filled plots click by click on the drawing canvas. It listens for PenCanvas left clicks:
 * the first creates a plot from the SaveManager prefab under ParentPlots, and each click adds a
 * point at the grid cursor and regenerates the plot's mesh. A right click removes the last point,
 * and Return goes to the toolbar's Enter handling. Once PlotCreate is off, by EnterKeyDown or from
 * elsewhere, the plot in progress is finished or discarded.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;

public class PlotTool : MonoBehaviour
{
    public GameObject ParentPlots;

    [Header("State")]
    public bool PlotCreate;
    public bool PlotInteractOverride;
    public bool isPlotInteract;

    private LineGenerator currentPlot;
    private GridManager grid;
    private PenCanvas pencanvas;
    private SaveManager saveManager;
    private SortingManager sortingManager;
    private Toolbar toolbar;

    public bool isPlotToolActive
    {
        get { return PlotCreate; }
    }

    public void Start()
    {
        grid = FindFirstObjectByType<GridManager>();
        pencanvas = FindFirstObjectByType<PenCanvas>();
        saveManager = FindFirstObjectByType<SaveManager>();
        sortingManager = FindFirstObjectByType<SortingManager>();
        toolbar = FindFirstObjectByType<Toolbar>();
        // Clicks reach PlacePoint through this event; OnDestroy removes the handler again.
        pencanvas.OnPenCanvasLeftClickEvent += PlacePoint;
    }

    private void OnDestroy()
    {
        if (pencanvas != null)
        {
            pencanvas.OnPenCanvasLeftClickEvent -= PlacePoint;
        }
    }

    public void Update()
    {
        // currentPlot is checked first because UndoPoint reads its last point.
        if (PlotCreate && currentPlot != null && Input.GetMouseButtonDown(1) && pencanvas.ishovering)
        {
            UndoPoint();
        }
        if (PlotCreate && Input.GetKeyDown(KeyCode.Return))
        {
            toolbar.EnterKeyButton();
        }
        // Catches PlotCreate being switched off elsewhere, so an unfinished plot is never left
        // open.
        if (!PlotCreate && currentPlot != null)
        {
            FinishPlot();
        }
    }

    private void PlacePoint()
    {
        // Interacting with an existing plot, or the override, stops clicks from adding points.
        if (!PlotCreate || isPlotInteract || PlotInteractOverride)
        {
            return;
        }
        if (currentPlot == null)
        {
            GameObject plot = Instantiate(saveManager.PlotBasePrefab, ParentPlots.transform.position, Quaternion.identity, ParentPlots.transform);
            plot.name = "Plot";
            currentPlot = plot.GetComponent<LineGenerator>();
            currentPlot.sortingOrder = sortingManager.GetNextSortingOrder();
            // GenerateMesh, below, gives the plot's sorting group its order
            if (plot.GetComponent<SortingGroup>() == null)
            {
                plot.AddComponent<SortingGroup>();
            }
        }

        Vector3 position = grid.cursor.transform.position;
        position.z = 0;
        // Points are children of the plot, so destroying the plot removes them too.
        GameObject point = Instantiate(saveManager.PointPrefab, position, Quaternion.identity, currentPlot.transform);
        currentPlot.Points.Add(point);
        currentPlot.GenerateMesh();
        saveManager.hasUnsavedChanges = true;
    }

    private void UndoPoint()
    {
        GameObject last = currentPlot.Points[currentPlot.Points.Count - 1];
        currentPlot.Points.Remove(last);
        Destroy(last);
        currentPlot.GenerateMesh();
        // A plot with no points left is removed so the next click starts a new one.
        if (currentPlot.Points.Count == 0)
        {
            Destroy(currentPlot.gameObject);
            currentPlot = null;
        }
    }

    public void EnterKeyDown()
    {
        PlotCreate = false;
        if (currentPlot != null)
        {
            FinishPlot();
        }
    }

    // A plot needs three points; a finished plot hides its points until it is selected
    private void FinishPlot()
    {
        // Fewer than three points make no area, so the plot is discarded; either way currentPlot
        // is cleared so the next click starts afresh.
        if (currentPlot.Points.Count < 3)
        {
            Destroy(currentPlot.gameObject);
        }
        else
        {
            foreach (GameObject point in currentPlot.Points)
            {
                point.GetComponent<Image>().enabled = false;
            }
            currentPlot.GenerateMesh();
        }
        currentPlot = null;
    }
}
