/*
 * Each line segment gets one of these overlays, which handles hover help, selection, deletion, the
 * properties panel and placing a blind connection point where the line being drawn joins this one.
 * Start looks up the scene's shared tools and the parent LineRenderer and subscribes Deselect to
 * the pen canvas left-click event, and OnDestroy unsubscribes it. Click or PipeHover calls
 * FindClosest to put a blind point on the nearest segment and store that segment's indices. Update
 * then slides the point along that segment with the mouse until a left release calls AddBlind or a
 * right release calls CancelBlind. The overlays coordinate through DrainageTool flags (Blind,
 * Drawing, FocusedOverlay, CoreLine, TempOverlay), which these methods set and clear together.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OverlayLine : MonoBehaviour
{
    private DrainageTool Draintool;
    public LineRenderer Line; // Reference to the MHguide's line renderer
    private lineController linecontroller;
    private GhostMH ghostMHScript;
    private ChamberProperties Chamberproperties;
    private Toolbar toolbar;
    private ReferenceScript currentlineref;
    private CursorManager cursormanager;

    private HelperTextScript helperText;

    private SelectionManager selectionmanager;
    private SaveManager savemanager;

    [HideInInspector] public GameObject lineobj;

    [Header("Blind Point")]
    [SerializeField] public GameObject BlindPoint_Prefab;
    /// <summary>
    /// The spawned blind point; every path that ends blind mode destroys it.
    /// </summary>
    public GameObject blindPoint_;

    [Header("Blind Point Pos")]
    [SerializeField] public Vector3 Blindpos;

    [Header("BlindPoint?")]
    [SerializeField] public bool isblindactive;

    [Header("Hovering?")]
    [SerializeField] public bool PipeHovering;

    [Header("OverlayGlow")]
    [SerializeField] public GameObject OverlayGlow;

    private LinePropertiesManager propertiesManager;
    private ReferenceScript refScript;

    /// <summary>
    /// Object whose ReferenceScript is toggled on right-click and on deselect, and refreshed by
    /// UpdateBindedRefOverlay.
    /// </summary>
    [SerializeField] public GameObject BindedRef;

    public bool isSelected;
    private PenCanvas pencanvas;
    [SerializeField] public Color SelectedColor;
    public Color DisabledColor;
    [SerializeField] public UnityEngine.UI.Button OverlayBttn;
    /// <summary>
    /// The LineRenderer must be found before lineobj, currentlineref and linecontroller, which are
    /// all read from it; OverlayGlow must be set in the inspector or the button lookup fails.
    /// </summary>
    public void Start()
    {
        Draintool = FindFirstObjectByType<DrainageTool>();
        ghostMHScript = FindFirstObjectByType<GhostMH>();
        cursormanager = FindFirstObjectByType<CursorManager>();
        pencanvas = FindFirstObjectByType<PenCanvas>();

        Line = GetComponentInParent<LineRenderer>();
        toolbar = FindFirstObjectByType<Toolbar>();

        lineobj = Line.gameObject;
        currentlineref = Line.GetComponentInChildren<ReferenceScript>();

        helperText = FindFirstObjectByType<HelperTextScript>();

        // Any left click on the pen canvas now deselects this overlay, so the handler has to be
        // removed in OnDestroy.
        pencanvas.OnPenCanvasLeftClickEvent += Deselect;

        linecontroller = Line.gameObject.GetComponent<lineController>();
        OverlayBttn = OverlayGlow.GetComponent<UnityEngine.UI.Button>();


        selectionmanager = FindFirstObjectByType<SelectionManager>();
        savemanager = FindFirstObjectByType<SaveManager>();
    }

    private void OnDestroy()
    {
        if (pencanvas != null)
        {
            pencanvas.OnPenCanvasLeftClickEvent -= Deselect;
        }
    }

    /// <summary>
    /// Stays false for 0.3 seconds after a blind starts, so a quick release of the same click that
    /// started it cannot confirm it in AddBlind.
    /// </summary>
    private bool blindready;

    /// <summary>
    /// Endpoints of the segment FindClosest picked; Update keeps reusing them so the point stays on
    /// that one segment.
    /// </summary>
    private int nearestPointIndex1;
    private int nearestPointIndex2;

    public void Update()
    {
        // When another overlay holds the blind focus, this one drops its blind point and shows its
        // disabled color. The focused overlay shows its highlighted color instead.
        if (Draintool.FocusedOverlay != null && isblindactive)
        {
            if (this.gameObject != Draintool.FocusedOverlay)
            {
                isblindactive = false;
                Destroy(blindPoint_.gameObject);
                Color fadedColor = OverlayBttn.colors.disabledColor;
                UnityEngine.UI.ColorBlock colorblock1 = OverlayBttn.colors;
                colorblock1.normalColor = fadedColor;
                OverlayBttn.colors = colorblock1;
            }
            else
            {
                Color fadedColor = OverlayBttn.colors.highlightedColor;
                UnityEngine.UI.ColorBlock colorblock1 = OverlayBttn.colors;
                colorblock1.normalColor = fadedColor;
                OverlayBttn.colors = colorblock1;
            }

        }

        if (isblindactive)
        {

            if (blindPoint_ != null)
            {
                Vector3 point1 = Line.GetPosition(nearestPointIndex1);
                Vector3 point2 = Line.GetPosition(nearestPointIndex2);

                // A zero-length segment gives a zero direction, so the projection is 0 and the
                // point stays on point1.
                Vector3 lineDir = (point2 - point1).normalized;
                
                // Project mouse position onto the line
                float projectionLength = Vector3.Dot(GetMousePosition() - point1, lineDir);
                float lineLength = Vector3.Distance(point1, point2);


                // With epsilon at -5 the clamp range becomes [min(5, len/2), max(len-5, len/2)],
                // which keeps the point 5 units in from each end. For example, a length of 20
                // gives [5, 15], and a length of 6 gives [3, 3], which pins the point to the
                // midpoint. FindClosest clamps to the whole segment instead.
                float epsilon = -5;

                // Clamp projection so it stays on the segment
                float clampedLength = Mathf.Clamp(projectionLength, Mathf.Min(-epsilon, lineLength / 2f), Mathf.Max(lineLength + epsilon, lineLength / 2f));
                Vector3 newPosition = point1 + lineDir * clampedLength;

                blindPoint_.transform.position = newPosition;

                Blindpos = newPosition;
               

                // A left release only takes effect once AddBlind's own checks pass, but a right
                // release always cancels.
                if (Input.GetMouseButtonUp(0))
                {
                    AddBlind();
                }

                if (Input.GetMouseButtonUp(1))
                {
                    CancelBlind();
                }


            }
        }
        else if (blindPoint_ != null)
        {
            Destroy(blindPoint_);
        }

        // Delete on the selected overlay marks the save dirty, clears the hover flags and help
        // texts, and then has the line controller remove this segment.
        if (isSelected == true && Input.GetKeyDown(KeyCode.Delete))
        {
            toolbar.LinePropertiesToolTipPrompt.SetActive(false);
            savemanager.hasUnsavedChanges = true;
            PipeHovering = false;
            Draintool.isoverlayhover = false;
            helperText.active = true;
            helperText.ClearHelpTexts();
            linecontroller.RemoveLineSegment(this.gameObject);
        }
    }

    /// <summary>
    /// Sets the shared hover flags. While a different line is being drawn, it switches the cursor
    /// to add mode and shows connect help. If a blind is already in progress on any overlay, the
    /// blind moves here.
    /// </summary>
    public void PipeHover()
    {
        PipeHovering = true;
        Draintool.isoverlayhover = true;

        if (Draintool.Drawing == true)
        {
            if (Draintool.CurrentLine != Line.gameObject.GetComponent<lineController>())
            {
                cursormanager.AddMode();
                if (Draintool.FocusedOverlay != null)
                {
                     if (Draintool.Blind)
                     {

                        // Clearing Blind and isblindactive before InitBlindPointFunction is what
                        // lets that method restart the blind. The FocusedOverlay that FindClosest
                        // sets here tells the previous overlay's Update to drop its own point.
                        Draintool.FocusedOverlay = null;
                        FindClosest();
                        Draintool.Blind = false;
                        isblindactive = false;
                        ghostMHScript.ResetLine();
                        if (blindPoint_.gameObject != null)
                        {
                            Destroy(blindPoint_.gameObject);
                        }
                        InitBlindPointFunction();
                        Debug.Log("Changing focus");
                     }
                }

                // In-connect guide
                if (!Draintool.ChamberHovering)
                {
                    helperText.AddHelpText(new KeyValuePair<Sprite, string>[] {
                        new KeyValuePair<Sprite, string>(helperText.LeftMouseButton, "Connect To Line")
                    });
                }
            }

        }

        // Initial Hover Guide (Select/Properties)
        if (Draintool.Drawing == false && !Draintool.ChamberHovering)
        {
            helperText.AddHelpText(new KeyValuePair<Sprite, string>[] {
                new KeyValuePair<Sprite, string>(helperText.LeftMouseButton, "Select"),
                new KeyValuePair<Sprite, string>(helperText.RightMouseButton, "Properties"),
            });
        }
    }
    /// <summary>
    /// Restores the default cursor while drawing. When the overlay is not selected and nothing is
    /// being drawn, the help text falls back to the pen canvas's hints if the pointer is still over
    /// it, and is cleared otherwise.
    /// </summary>
    public void ExitPipeHover()
    {
        PipeHovering = false;
        Draintool.isoverlayhover = false;


        if (Draintool.Drawing == true)
        {
            cursormanager.Default();
        }
       

        if (isSelected == false && !Draintool.Drawing)
        {
            if (!pencanvas.ishovering)
                helperText.ClearHelpTexts();
            else
                pencanvas.SetHelpTexts();
        }


    }

    /// <summary>
    /// Confirms only when a blind is active, no chamber is hovered and the 0.3 s delay has passed.
    /// It clears the blind and drawing state and the ghost line before handing over to
    /// DrainageTool.AddBlind.
    /// </summary>
    public void AddBlind()
    {
        if (isblindactive && !Draintool.ChamberHovering && blindready == true)
        {
            isblindactive = false;
            Draintool.Blind = false;
            Draintool.Drawing = false;
            Destroy(blindPoint_.gameObject);
            ghostMHScript.ResetLine();
            Draintool.AddBlind();

            // This local shadows the field, but it reads the same Button that Start stored in
            // OverlayBttn.
            UnityEngine.UI.Button OverlayGlow = this.OverlayGlow.GetComponent<UnityEngine.UI.Button>();
            Color fadedColor = OverlayGlow.colors.disabledColor;
            UnityEngine.UI.ColorBlock colorblock1 = OverlayGlow.colors;
            colorblock1.normalColor = fadedColor;
            OverlayGlow.colors = colorblock1;

            savemanager.hasUnsavedChanges = true;
        }
    }
    /// <summary>
    /// Unlike AddBlind, this has no checks: it ends the line DrainageTool is drawing, clears the
    /// blind and drawing flags and removes the point.
    /// </summary>
    public void CancelBlind()
    {

        isblindactive = false;
        cursormanager.Default();
        Draintool.EndCurrentLine();
        Draintool.Blind = false;
        Draintool.Drawing = false;

        Color fadedColor = OverlayBttn.colors.disabledColor;
        UnityEngine.UI.ColorBlock colorblock1 = OverlayBttn.colors;
        colorblock1.normalColor = fadedColor;
        OverlayBttn.colors = colorblock1;


        Destroy(blindPoint_.gameObject);

    }

    /// <summary>
    /// A left click selects the overlay, shows the delete hint and may start a blind when another
    /// line is being drawn. With the select tool it opens the line prompt. It then clears selection
    /// on sibling overlays, so only one per parent stays selected. A right click while not drawing
    /// opens the properties panel and toggles the bound reference.
    /// </summary>
    public void Click()
    {
        isSelected = true;
        if (Input.GetMouseButtonDown(0))
        {
            helperText.AddHelpText(new KeyValuePair<Sprite, string>[] {
                new KeyValuePair<Sprite, string>(helperText.DeleteKey, "Delete Line"),
            });

            helperText.active = false;

            blindready = false;
            // Starts the confirmation delay on every left click, whether or not a blind starts.
            StartCoroutine(WaitForConfirmation());

            if (!isblindactive && !Draintool.ChamberHovering)
            {
                if (Draintool.FoullineON == true || Draintool.StormlineON == true || Draintool.CombinedlineOn == true)
                {

                    linecontroller = GetComponentInParent<lineController>();
                    // prevent creating blind points that clash
                    if (Draintool.CurrentLine != linecontroller && Draintool.CurrentLine != null)
                    {
                        if (!Draintool.Blind)
                        {
                            FindClosest();
                            Draintool.Blind = true;
                            isblindactive = true;
                            Draintool.CoreLine = gameObject.GetComponentInParent<lineController>();
                            Draintool.TempOverlay = this;

                            helperText.AddHelpText(new KeyValuePair<Sprite, string>[] {
                                new KeyValuePair<Sprite, string>(helperText.LeftMouseButton, "Confirm Connection"),
                            });
                        }

                    }
                }
            }

            if (!Draintool.Drawing && !Draintool.ChamberHovering && linecontroller != null && selectionmanager.is_selecttool == true)
            {
                toolbar.SetLinePrompt(this.gameObject);
            }

            // Walks the siblings under the same parent so only this overlay keeps isSelected.
            foreach (Transform child in transform.parent.transform)
            {
                if (child.gameObject != this.gameObject)
                {
                    OverlayLine cline = child.GetComponent<OverlayLine>();
                    if (cline != null && cline.isSelected)
                    {
                        cline.isSelected = false;
                    }

                }                    
            }
        }

        if (Input.GetMouseButtonDown(1) && Draintool.Drawing == false)
        {
            // Registers this overlay with the pan handler, which Deselect releases again.
            FindFirstObjectByType<PanScript>().InteractingObj = this.gameObject;
            propertiesManager = FindFirstObjectByType<LinePropertiesManager>();
            if (propertiesManager != null)
            {
                propertiesManager.InitLineProperties(this.gameObject);
                propertiesManager.CurrentOverlay = this.gameObject;

                UnityEngine.UI.Button OverlayGlow = this.OverlayGlow.GetComponent<UnityEngine.UI.Button>();
                Color fadedColor = SelectedColor;
                UnityEngine.UI.ColorBlock colorblock1 = OverlayGlow.colors;
                colorblock1.normalColor = fadedColor;
                OverlayGlow.colors = colorblock1;

            }

            // The ReferenceScript is fetched lazily and cached after the first lookup.
            if (refScript == null && BindedRef != null)
            {
                refScript = BindedRef.GetComponent<ReferenceScript>();
            }

            if (refScript != null)
            {
                refScript.ToggleReference();
            }

        }
    }

    /// <summary>
    /// Unity's overloaded null check catches a destroyed overlay that is still subscribed. The
    /// button color is always reset. The rest of the clean-up runs only if the overlay was
    /// selected, and it toggles the bound reference again.
    /// </summary>
    public void Deselect()
    {
        if (this == null)
            return;

        Color fadedColor = DisabledColor;
        UnityEngine.UI.ColorBlock colorblock1 = OverlayBttn.colors;
        colorblock1.normalColor = fadedColor;
        OverlayBttn.colors = colorblock1;

        if (isSelected == true)
        {
            helperText.active = true;

            isSelected = false;

            PanScript pan = FindFirstObjectByType<PanScript>();
            if (pan != null && pan.InteractingObj == this.gameObject)
                pan.InteractingObj = null;

            // Falls back to the pen canvas hints while the pointer is over it.
            if (!pencanvas.ishovering)
                helperText.ClearHelpTexts();
            else
                pencanvas.SetHelpTexts();

            // Fix for properties not showing
            if (refScript == null && BindedRef != null)
                refScript = BindedRef.GetComponent<ReferenceScript>();
            if (refScript != null)
                refScript.ToggleReference();



        }
    }

    /// <summary>
    /// Replaces any previous blind point, takes the blind focus, then scans every segment for the
    /// one nearest the mouse. A strict less-than means ties keep the earliest segment. For example,
    /// a mouse at (3,4) over a segment from (0,0) to (10,0) projects 3 along it and lands at (3,0).
    /// </summary>
    public void FindClosest()
    {
        if (blindPoint_ != null)
        {
            Destroy(blindPoint_);
        }
        // The point is parented under DrainageTool's dot container rather than under this overlay.
        blindPoint_ = Instantiate(BlindPoint_Prefab, GetMousePosition(), Quaternion.identity, Draintool.dotparent.transform);

        Draintool.FocusedOverlay = this.gameObject;

        float minDistance = float.MaxValue;
        int nearestSegmentIndex = 0;

        // Find the nearest segment
        for (int i = 0; i < Line.positionCount - 1; i++)
        {
            Vector3 segmentStart = Line.GetPosition(i);
            Vector3 segmentEnd = Line.GetPosition(i + 1);

            float distance = DistanceToLineSegment(GetMousePosition(), segmentStart, segmentEnd);
            if (distance < minDistance)
            {
                minDistance = distance;
                nearestSegmentIndex = i;
            }
        }

        // Project mouse position onto the line
        Vector3 point1 = Line.GetPosition(nearestSegmentIndex);
        Vector3 point2 = Line.GetPosition(nearestSegmentIndex + 1);

        Vector3 lineDir = (point2 - point1).normalized;
        float projectionLength = Vector3.Dot(GetMousePosition() - point1, lineDir);
        float lineLength = Vector3.Distance(point1, point2);

        // Clamp projection so it stays on the segment
        float clampedLength = Mathf.Clamp(projectionLength, 0, lineLength);
        Vector3 newPosition = point1 + lineDir * clampedLength;

        blindPoint_.transform.position = newPosition;

        // Save Line position
        Blindpos = newPosition;

        nearestPointIndex1 = nearestSegmentIndex;
        nearestPointIndex2 = nearestSegmentIndex + 1;


    }


    /// <summary>
    /// Paints the button's normal color with SelectedColor; Unhighlight restores DisabledColor.
    /// </summary>
    public void SetHighlighted()
    {
        Color fadedColor = SelectedColor;
        UnityEngine.UI.ColorBlock colorblock1 = OverlayBttn.colors;
        colorblock1.normalColor = fadedColor;
        OverlayBttn.colors = colorblock1;
    }

    public void Unhighlight()
    {
        Color fadedColor = DisabledColor;
        UnityEngine.UI.ColorBlock colorblock1 = OverlayBttn.colors;
        colorblock1.normalColor = fadedColor;
        OverlayBttn.colors = colorblock1;
    }

    Vector3 GetMousePosition()
    {
        // z is flattened to 0 so every distance and projection is measured on the drawing plane.
        Vector3 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        mousePosition.z = 0f;
        return mousePosition;
    }

    /// <summary>
    /// Runs once per blind start and sets blindready after 0.3 seconds.
    /// </summary>
    IEnumerator WaitForConfirmation()
    {
        yield return new WaitForSeconds(0.3f); //wait time
        blindready = true;
    }


    /// <summary>
    /// Measures to the closest point on the segment, clamping the projection to the endpoints. For
    /// example, point (12,1) against (0,0)-(10,0) projects 12, which is past the length of 10, so
    /// the result is the distance to (10,0), about 2.24.
    /// </summary>
    private float DistanceToLineSegment(Vector3 point, Vector3 linePoint1, Vector3 linePoint2)
    {
        Vector3 segment = linePoint2 - linePoint1;
        float lineLength = segment.magnitude;
        Vector3 lineDirection = segment / lineLength;

        float projectionLength = Vector3.Dot(point - linePoint1, lineDirection);

        if (projectionLength <= 0)
        {
            return Vector3.Distance(point, linePoint1);
        }
        else if (projectionLength >= lineLength)
        {
            return Vector3.Distance(point, linePoint2);
        }
        else
        {
            Vector3 projection = linePoint1 + projectionLength * lineDirection;
            return Vector3.Distance(point, projection);
        }
    }

    /// <summary>
    /// Forwards to the first ReferenceScript found on BindedRef or its children.
    /// </summary>
    public void UpdateBindedRefOverlay()
    {
        if (BindedRef != null)
        {
            BindedRef.GetComponentInChildren<ReferenceScript>().UpdateOverlay();
        }
    }

    /// <summary>
    /// Repeats the blind-start branch of Click without the help text, selection or mouse-button
    /// checks. It has the same conditions: no blind active, no chamber hovered, a line type
    /// switched on and a different line in progress.
    /// </summary>
    private void InitBlindPointFunction()
    {
        blindready = false;
        StartCoroutine(WaitForConfirmation());

        if (!isblindactive && !Draintool.ChamberHovering)
        {
            if (Draintool.FoullineON == true || Draintool.StormlineON == true || Draintool.CombinedlineOn == true)
            {

                linecontroller = GetComponentInParent<lineController>();
                // prevent creating blind points that clash
                if (Draintool.CurrentLine != linecontroller && Draintool.CurrentLine != null)
                {
                    if (!Draintool.Blind)
                    {
                        Debug.Log("blind : True");
                        FindClosest();
                        Draintool.Blind = true;
                        isblindactive = true;
                        Draintool.CoreLine = gameObject.GetComponentInParent<lineController>();
                        Draintool.TempOverlay = this;
                    }

                }
            }
        }

    }

}
