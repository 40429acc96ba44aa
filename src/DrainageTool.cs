using System.Collections.Generic;
using UnityEngine;

public class DrainageTool : MonoBehaviour
{
    [Header("Parents")]
    public GameObject dotparent;
    public GameObject lineparent;
    public GameObject DefectParent;

    [Header("Prefabs")]
    public GameObject DotPrefab;
    public GameObject LinePrefab;

    [Header("Colours")]
    public Color FoulColour = new Color(0.8f, 0.1f, 0.1f, 1f);
    public Color StormColour = new Color(0.1f, 0.3f, 0.9f, 1f);
    public Color CombinedColour = new Color(0.5f, 0.2f, 0.7f, 1f);

    [Header("Mode")]
    public bool FoullineON;
    public bool StormlineON;
    public bool CombinedlineOn;
    public bool isDrain; // the line starts at an ACO drain: a storm line
    public bool Blind; // a blind connection into another pipe is being placed
    public bool BranchMode; // the next chamber makes the current line a branch
    public bool Drawing;
    public string Fitting = ""; // placed by the next click: Gully, RWP, Outfall, SinkGully, SVP, SK, WC or Aco
    public bool continuePlaceMode = true; // a chamber clicked in line mode starts the next line
    public bool WilLCreateLine; // ... as a new line even when it ends its own line

    [Header("Current")]
    public lineController CurrentLine;
    public GameObject PreviousDot;
    public GameObject currentDot;
    public GameObject ContinueDot;
    public bool ChamberHovering;
    public bool isoverlayhover;

    [Header("Blind Point")]
    public GameObject FocusedOverlay;
    public lineController CoreLine;
    public OverlayLine TempOverlay;

    public GhostMH ghostmh;

    private PenCanvas pencanvas;
    private GridManager grid;
    private Toolbar toolbar;
    private DrainageFeature drainfeature;
    private SaveManager saveManager;
    private HelperTextScript helperText;

    public bool Branch => BranchMode;

    public void Awake()
    {
        ghostmh = FindFirstObjectByType<GhostMH>();
    }

    public void Start()
    {
        pencanvas = FindFirstObjectByType<PenCanvas>();
        grid = FindFirstObjectByType<GridManager>();
        toolbar = FindFirstObjectByType<Toolbar>();
        drainfeature = FindFirstObjectByType<DrainageFeature>();
        saveManager = FindFirstObjectByType<SaveManager>();
        helperText = FindFirstObjectByType<HelperTextScript>();
        pencanvas.OnPenCanvasLeftClickEvent += PlaceOnCanvas;
    }

    public void OnDestroy()
    {
        if (pencanvas != null)
        {
            pencanvas.OnPenCanvasLeftClickEvent -= PlaceOnCanvas;
        }
    }

    public void Update()
    {
        if (toolbar.linemode && Input.GetKeyDown(KeyCode.Return))
        {
            toolbar.EnterKeyButton();
        }
    }

    #region Modes
    public void FoulLine()
    {
        SetMode(true, false, false);
    }

    public void StormLine()
    {
        SetMode(false, true, false);
    }

    public void CombinedLine()
    {
        SetMode(false, false, true);
    }

    // A new sewer type ends the line being drawn.
    private void SetMode(bool foul, bool storm, bool combined)
    {
        if (CurrentLine != null && (FoullineON != foul || StormlineON != storm || CombinedlineOn != combined))
        {
            EndCurrentLine();
        }
        FoullineON = foul;
        StormlineON = storm;
        CombinedlineOn = combined;
        Fitting = "";
    }

    public void AddGully() { AddFitting("Gully", true); }
    public void AddRWP() { AddFitting("RWP", true); }
    public void AddOutfall() { AddFitting("Outfall", true); }
    public void AddSinkGully() { AddFitting("SinkGully", false); }
    public void ADDSVP() { AddFitting("SVP", false); }
    public void AddSK() { AddFitting("SK", false); }
    public void AddWC() { AddFitting("WC", false); }

    // The next click places the fitting, joined to the line being drawn or starting a line
    // (storm or foul as given, when no line mode is on).
    public void AddFitting(string fitting, bool storm)
    {
        if (!FoullineON && !StormlineON && !CombinedlineOn)
        {
            if (storm) StormLine();
            else FoulLine();
        }
        Fitting = fitting;
        toolbar.linemode = true;
    }

    // Return / the enter button: ends the line and leaves line mode.
    public void EnterKeyDown()
    {
        EndCurrentLine();
        SetMode(false, false, false);
        grid.DefaultSnapMode();
        ContinueDot = null;
        toolbar.linemode = false;
        helperText.ClearHelpTexts();
    }

    // Ends the line being drawn (a line of one chamber is dropped, the chamber stays); line mode stays on.
    public void EndCurrentLine()
    {
        if (CurrentLine != null && CurrentLine.dots.Count < 2)
        {
            DropLine(CurrentLine);
        }
        CurrentLine = null;
        Drawing = false;
        Blind = false;
        BranchMode = false;
        isDrain = false;
        FocusedOverlay = null;
        ghostmh.ResetLine();
    }
    #endregion

    #region Placing
    // Left click on the empty drawing.
    private void PlaceOnCanvas()
    {
        if (!toolbar.linemode || ChamberHovering || isoverlayhover || Blind)
        {
            return;
        }
        Vector3 position = grid.cursor.transform.position;
        position.z = 0f;

        ChamberProperties chamber;
        if (Fitting == "Aco")
        {
            chamber = drainfeature.PlaceAco(position, dotparent.transform);
            chamber.SetChamberColor(StormColour);
            isDrain = true;
        }
        else
        {
            chamber = NewChamber(position);
            string style = Fitting == "" ? (StormlineON ? "SMH.Circle" : "FMH.Circle") : Fitting;
            if (Fitting == "SK" || Fitting == "WC")
            {
                style = "Point";
                chamber.ReferenceInputField.SetTextWithoutNotify(Fitting);
            }
            string tank = ghostmh.TakePendingStyle();
            chamber.SetStyle(tank != "" ? tank : style);
        }

        if (CurrentLine == null)
        {
            BeginLine();
        }
        CurrentLine.Addpoint(chamber);
        if (Fitting != "")
        {
            Fitting = "";
            grid.DefaultSnapMode();
        }
        saveManager.hasUnsavedChanges = true;
    }

    // The line the clicks add to: the line of the chamber chosen to continue from when it ends there,
    // otherwise a new line (starting at that chamber, if any).
    private void BeginLine()
    {
        ChamberProperties from = continuePlaceMode && ContinueDot != null ? ContinueDot.GetComponent<ChamberProperties>() : null;
        ContinueDot = null;
        if (from != null && !WilLCreateLine && from.line != null && from.line.dots.IndexOf(from) == from.line.dots.Count - 1)
        {
            CurrentLine = from.line;
            return;
        }
        CurrentLine = NewLine(ModeColour());
        CurrentLine.isgullyline = Fitting == "Gully";
        if (from != null)
        {
            Attach(CurrentLine, from);
        }
    }

    // Starts a branch line from the chamber of the prompt; the first chamber placed marks it as a branch.
    public void AddBranch()
    {
        ChamberProperties start = toolbar.TheCurrentChamber.GetComponent<ChamberProperties>();
        start.Branchpoint = true;
        BranchMode = true;
        CurrentLine = NewLine(ModeColour());
        Attach(CurrentLine, start);
        currentDot = start.gameObject;
        Drawing = true;
        ghostmh.LastDot = start.gameObject;
    }

    // The line being drawn ends at an existing chamber.
    public void ConnectToChamber(ChamberProperties chamber)
    {
        if (CurrentLine.dots.Contains(chamber))
        {
            return;
        }
        Attach(CurrentLine, chamber);
        RefreshLine(CurrentLine);
        saveManager.hasUnsavedChanges = true;
        EndCurrentLine();
    }

    // Confirms the blind point of TempOverlay: the line being drawn ends on it, and CoreLine runs through it.
    public void AddBlind()
    {
        ReferenceScript segment = TempOverlay.BindedRef.GetComponent<ReferenceScript>();
        ChamberProperties blind = NewChamber(TempOverlay.Blindpos);
        blind.NoneStyle();
        blind.ChamberBlind = true;

        Blind = true; // names it "B-..."; EndCurrentLine clears it
        CurrentLine.Addpoint(blind);

        CoreLine.dots.Insert(CoreLine.dots.IndexOf(segment.dot1.GetComponent<ChamberProperties>()) + 1, blind);
        blind.LineControllers.Add(CoreLine);
        CoreLine.RebuildOverlays();
        EndCurrentLine();
    }

    private ChamberProperties NewChamber(Vector3 position)
    {
        ChamberProperties chamber = Instantiate(DotPrefab, position, Quaternion.identity, dotparent.transform).GetComponent<ChamberProperties>();
        chamber.SetChamberColor(ModeColour());
        return chamber;
    }

    private Color ModeColour()
    {
        if (StormlineON) return StormColour;
        if (CombinedlineOn) return CombinedColour;
        return FoulColour;
    }
    #endregion

    #region Lines
    private lineController NewLine(Color colour)
    {
        GameObject obj = Instantiate(LinePrefab, lineparent.transform.position, Quaternion.identity, lineparent.transform);
        lineController line = obj.GetComponent<lineController>();
        line.arrowlinerenderer = obj.GetComponentInChildren<ArrowLineRenderer>();
        line.AddOverlaysScript = obj.GetComponentInChildren<AddOverlayToLineRenderer>();
        line.SetColor(colour);
        return line;
    }

    // Removes a line left with fewer than two chambers; its chambers stay.
    public void DropLine(lineController line)
    {
        foreach (ChamberProperties dot in line.dots)
        {
            dot.LineControllers.Remove(line);
        }
        Destroy(line.gameObject);
    }

    // Adds an existing chamber to a line, keeping its name.
    private void Attach(lineController line, ChamberProperties chamber)
    {
        chamber.SetLine(line);
        line.dots.Add(chamber);
    }

    private void RefreshLine(lineController line)
    {
        line.arrowlinerenderer.UpdateArrows();
        line.AddOverlaysScript.UpdateOverlays();
    }

    // A line of its own between two chambers (a pipe segment isolated from its line).
    public lineController LineSegment(ChamberProperties dot1, ChamberProperties dot2, Color colour)
    {
        lineController line = NewLine(colour);
        line.Foul = dot1.ChamberFoul;
        line.Storm = dot1.ChamberStorm;
        line.Combined = dot1.ChamberCombined;
        Attach(line, dot1);
        Attach(line, dot2);
        RefreshLine(line);
        return line;
    }

    // The part of a split line after the removed segment becomes a line like the old one, keeping its labels.
    public void CreateLineAfterDot(List<ChamberProperties> dots, lineController oldLine)
    {
        lineController line = NewLine(oldLine.ThisLineRenderer.startColor);
        line.Foul = oldLine.Foul;
        line.Storm = oldLine.Storm;
        line.Combined = oldLine.Combined;
        line.isbranched = oldLine.isbranched;
        line.arrowlinerenderer.flipDirection = oldLine.arrowlinerenderer.flipDirection;
        line.arrowlinerenderer.isCreate = oldLine.arrowlinerenderer.isCreate;
        foreach (ChamberProperties dot in dots)
        {
            Attach(line, dot);
        }

        List<Transform> references = new List<Transform>();
        foreach (Transform reference in oldLine.ReferenceParent)
        {
            references.Add(reference);
        }
        foreach (Transform reference in references)
        {
            ReferenceScript refScript = reference.GetComponent<ReferenceScript>();
            if (refScript != null && AddOverlayToLineRenderer.IsSegment(line, refScript.dot1, refScript.dot2))
            {
                reference.SetParent(line.ReferenceParent);
            }
        }

        string lineType = oldLine.GetLineStyleType();
        if (lineType != "Default")
        {
            line.SetLineTypeByString(lineType, line);
        }
        RefreshLine(line);
    }
    #endregion
}
