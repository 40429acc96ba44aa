using UnityEngine;

public class GhostMH : MonoBehaviour
{
    [Header("Ghost")]
    public GameObject Ghost;
    public LineRenderer GhostLine;
    public GameObject LastDot;

    [Header("T Key")]
    public int PressCount;
    public string currentKey = "";
    public string PendingStyle = ""; // chamber type given to the next chamber placed
    private static readonly string[] TankStyles = { "Soakaway", "SepticTank", "Interceptor", "HydroBrake" };

    private DrainageTool draintool;
    private GridManager grid;
    private Toolbar toolbar;

    public void Start()
    {
        draintool = FindFirstObjectByType<DrainageTool>();
        grid = FindFirstObjectByType<GridManager>();
        toolbar = FindFirstObjectByType<Toolbar>();
        ResetLine();
    }

    public void Update()
    {
        Ghost.SetActive(toolbar.linemode);
        GhostLine.positionCount = 0;
        if (!toolbar.linemode)
        {
            return;
        }

        Vector3 position = grid.cursor.transform.position;
        position.z = 0f;
        Ghost.transform.position = position;

        if (LastDot != null && draintool.Drawing && !draintool.Blind)
        {
            Vector3 last = LastDot.transform.position;
            last.z = 0f;
            GhostLine.positionCount = 2;
            GhostLine.SetPosition(0, last);
            GhostLine.SetPosition(1, position);
        }
    }

    public void ResetLine()
    {
        LastDot = null;
        GhostLine.positionCount = 0;
    }

    // Each press moves on to the next tank style; the first press gives the first one.
    public void HandleTKeyPress()
    {
        if (currentKey == "T")
        {
            PressCount++;
        }
        else
        {
            currentKey = "T";
            PressCount = 0;
        }
        PendingStyle = TankStyles[PressCount % TankStyles.Length];
    }

    // The style for the chamber being placed now; the next one is a plain chamber again.
    public string TakePendingStyle()
    {
        string style = PendingStyle;
        PendingStyle = "";
        currentKey = "";
        PressCount = 0;
        return style;
    }
}
