/*
 * Lets the user pick a road piece and style, then carries a copy at the grid cursor and stamps
 * copies onto the canvas. A piece method picks a prefab by style index and goes through
 * StartPlacing and Carry, which instantiate it under RoadParent. Update moves the carried copy
 * with the cursor, turns it 45° on R, and ends building on Return or once the edit prompt is
 * hidden. Each PenCanvas left click runs Place, which leaves the copy where it is, flags unsaved
 * changes and spawns the next copy. Start must run first, since it finds the managers and
 * subscribes Place.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoadTool : MonoBehaviour
{
    public GameObject RoadParent;

    [Header("Default Style")]
    public GameObject Straight_Road_D;
    public GameObject Bend_90_Road_D;
    public GameObject T_Junction_Road_D;
    public GameObject Cross_Intersection_Road_D;
    public GameObject Bend_45_Road_D;

    [Header("Brick Style")]
    public GameObject Straight_Road_B;
    public GameObject Bend_90_Road_B;
    public GameObject T_Junction_Road_B;
    public GameObject Cross_Intersection_Road_B;
    public GameObject Bend_45_Road_B;

    [Header("Tarmac Style")]
    public GameObject Straight_Road_T;
    public GameObject Bend_90_Road_T;
    public GameObject T_Junction_Road_T;
    public GameObject Cross_Intersection_Road_T;
    public GameObject Bend_45_Road_T;

    // Toolbar.RoadStyle order: Default, Brick, Tarmac
    private static readonly string[] StyleSuffix = { "_D", "_B", "_T" };
    /// <summary>
    /// Each R press adds this many degrees, so eight presses bring a piece back to where it
    /// started.
    /// </summary>
    private const float RotationStep = 45f;

    /// <summary>
    /// The copy following the cursor, or null when no building is going on; Update and Place both
    /// do nothing while it is null.
    /// </summary>
    private GameObject placing;
    /// <summary>
    /// Kept so that Carry can make a fresh copy with the same prefab and name after every
    /// placement.
    /// </summary>
    private GameObject placingPrefab;
    private string placingName;
    private GridManager grid;
    private PenCanvas pencanvas;
    private SaveManager saveManager;
    private Toolbar toolbar;

    public void Start()
    {
        grid = FindFirstObjectByType<GridManager>();
        pencanvas = FindFirstObjectByType<PenCanvas>();
        saveManager = FindFirstObjectByType<SaveManager>();
        toolbar = FindFirstObjectByType<Toolbar>();
        // Place runs on every left click on the canvas; OnDestroy removes it again so that the
        // event no longer reaches this tool once it is destroyed.
        pencanvas.OnPenCanvasLeftClickEvent += Place;
    }

    private void OnDestroy()
    {
        if (pencanvas != null)
        {
            pencanvas.OnPenCanvasLeftClickEvent -= Place;
        }
    }

    public void StraightRoad(int style)
    {
        // The style indexes both the prefab array and StyleSuffix, so it must be 0, 1 or 2. For
        // example, style 1 gives Straight_Road_B named "Road_Straight_B". Any other value throws
        // IndexOutOfRangeException.
        StartPlacing(new[] { Straight_Road_D, Straight_Road_B, Straight_Road_T }[style], "Road_Straight" + StyleSuffix[style]);
    }

    public void T_Junction(int style)
    {
        StartPlacing(new[] { T_Junction_Road_D, T_Junction_Road_B, T_Junction_Road_T }[style], "Road_T_Junction" + StyleSuffix[style]);
    }

    public void Bend_90(int style)
    {
        StartPlacing(new[] { Bend_90_Road_D, Bend_90_Road_B, Bend_90_Road_T }[style], "Road_bend_90" + StyleSuffix[style]);
    }

    public void Bend_45(int style)
    {
        StartPlacing(new[] { Bend_45_Road_D, Bend_45_Road_B, Bend_45_Road_T }[style], "Road_bend_45" + StyleSuffix[style]);
    }

    public void Cross_Intersection(int style)
    {
        StartPlacing(new[] { Cross_Intersection_Road_D, Cross_Intersection_Road_B, Cross_Intersection_Road_T }[style], "Cross_Intersection_Road" + StyleSuffix[style]);
    }

    private void StartPlacing(GameObject prefab, string roadName)
    {
        Quaternion rotation = Quaternion.identity;
        // Switching pieces mid-build keeps the current turn: the old carried copy is destroyed,
        // and its rotation is passed on to the new one.
        if (placing != null)
        {
            rotation = placing.transform.rotation;
            Destroy(placing);
        }
        placingPrefab = prefab;
        placingName = roadName;
        Carry(rotation);
    }

    // A new copy of the chosen piece follows the cursor; it must not catch the click meant for the canvas under it
    private void Carry(Quaternion rotation)
    {
        // The name is set afterwards, so the copy does not carry the "(Clone)" suffix that
        // Instantiate adds.
        placing = Instantiate(placingPrefab, grid.cursor.transform.position, rotation, RoadParent.transform);
        placing.name = placingName;
        SetRaycast(placing, false);
    }

    public void Update()
    {
        if (placing == null)
        {
            return;
        }
        Vector3 position = grid.cursor.transform.position;
        // Zeroing z keeps the piece on the canvas plane, whatever depth the cursor has.
        position.z = 0;
        placing.transform.position = position;
        if (Input.GetKeyDown(KeyCode.R))
        {
            // The angle is read back from eulerAngles and increased by one step. For example, 315
            // becomes 360, which is the same turn as 0.
            placing.transform.rotation = Quaternion.Euler(0, 0, placing.transform.rotation.eulerAngles.z + RotationStep);
        }
        // Return, or Edit Mode left another way (the Enter button), ends building: the carried piece is not a road
        if (Input.GetKeyDown(KeyCode.Return) || !toolbar.EditPrompt.activeSelf)
        {
            // Clearing placing makes later Updates return early, so EditFocusExit is called once
            // per build session.
            Destroy(placing);
            placing = null;
            toolbar.EditFocusExit();
        }
    }

    // The piece under the cursor goes down; the next one follows the cursor with the same turn
    private void Place()
    {
        if (placing == null)
        {
            return;
        }
        // The placed copy takes clicks again, unlike the carried one.
        SetRaycast(placing, true);
        saveManager.hasUnsavedChanges = true;
        // The placed copy stays under RoadParent, and a new copy with the same rotation starts
        // following the cursor.
        Carry(placing.transform.rotation);
    }

    /// <summary>
    /// Covers each active Image on the piece and on its children, so a prefab made of several
    /// images is switched as a whole.
    /// </summary>
    private static void SetRaycast(GameObject road, bool on)
    {
        foreach (Image image in road.GetComponentsInChildren<Image>())
        {
            image.raycastTarget = on;
        }
    }
}
