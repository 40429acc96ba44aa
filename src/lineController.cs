using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class lineController : MonoBehaviour
{
    /*This script is attached to lines to store a list of dots in a persistent way.
    It also has some math functions to check if a position is within the line.*/
    [Header("")] // Multiple Headers
    public Transform ReferenceParent;
    private DrainageTool DrainageTool;
    private LineRenderer lr;

    [Header("Blind Point Positions")]
    public List<Vector3> BlindPointPositions = new List<Vector3>();

    [Header("Dots")]
    public List<ChamberProperties> dots;
    
    public string LineType;
    public bool Foul;
    public bool Storm;
    public bool Combined;




    [HideInInspector]
    public GameObject selecteddot;
    [HideInInspector]
    public GameObject OldDot;


    [Header("Line Overlays")]
    public ArrowLineRenderer arrowlinerenderer;
    public AddOverlayToLineRenderer AddOverlaysScript;


    [Header("Line Renderer")]
    public LineRenderer ThisLineRenderer;

    [HideInInspector]
    public Button lastdotbutton;
    private GhostMH ghostmh;
    [Header("")]
    public ActionManager actionmanager;

    [Header("Line Mat Type")]
    public bool isDefault = true;
    [HideInInspector]
    public bool BlindActive;


    [Header("Destroyed Chamber")]
    public GameObject DestroyedDot;

    [HideInInspector]
    public GameObject dot1;
    [HideInInspector]
    public GameObject dot2;
    private int Lineindex;

    //Line Type Properties
    public bool blindline;
    public bool isbranched;
    public bool isgullyline;
    public bool isDrainLine; // bool to display drain line connection icon, allowing the bypassing of incorrect line types
    public bool isDashed;
    public bool isDotted;
    public bool isDashDot;


    [Header("")]
    public bool isDownStream;


    public int totaldots;



    public void Awake()
    {
        lr = GetComponent<LineRenderer>();
        lr.positionCount = 0;
        // Any dots assigned in the Inspector are discarded, and the renderer starts empty.
        dots = new List<ChamberProperties>();

        DrainageTool = FindFirstObjectByType<DrainageTool>();
        ghostmh = FindFirstObjectByType<GhostMH>();
        actionmanager = FindFirstObjectByType<ActionManager>();
        isDefault = true;
    }
    void Start()
    {
        arrowlinerenderer = gameObject.GetComponentInChildren<ArrowLineRenderer>();
        AddOverlaysScript = gameObject.GetComponentInChildren<AddOverlayToLineRenderer>();
    }

    public void Addpoint(ChamberProperties dot)
    {
        //Assign last dot as the recently added dot (on creation default attach point b)
        OldDot = dot.gameObject;

        //Have drawing tool take a reference of the last dot
        DrainageTool.PreviousDot = dot.gameObject;

        //Reset the tool's reference of the current line to the dot just added, this is important for extra points added after a dot, it needs to know the latest added dot
        DrainageTool.currentDot = dot.gameObject;

        //Name the line and index the dot
        gameObject.name = "line:" + Lineindex;

        // The dot is appended at the end, so its index is the current count and the first dot gets
        // 0.
        dot.index = dots.Count;
        dot.SetLine(this);
        // Overlays are refreshed only from the second dot onwards, when a segment exists. They are
        // fetched again here because Addpoint can run before Start.
        if(dot.index > 0)
        {
            arrowlinerenderer = gameObject.GetComponentInChildren<ArrowLineRenderer>();
            AddOverlaysScript = gameObject.GetComponentInChildren<AddOverlayToLineRenderer>();
            StartCoroutine(UpdateOverlays());


        }
        // The dot's name becomes its index, and the prefixes below are added in order. For
        // example, the third dot of a blind foul line is named "B-FW2".
        dot.name = dot.index.ToString();
        //Line type checks
        if (DrainageTool.FoullineON || DrainageTool.StormlineON || DrainageTool.Blind || DrainageTool.CombinedlineOn || DrainageTool.Branch)
        {


            // If more than one type is on, the last block wins for the line's Foul, Storm and
            // Combined. The dot's Chamber flags only ever get set here, so they can add up.
            if (DrainageTool.FoullineON)
            {
                dot.gameObject.name = "FW" + dot.gameObject.name;
                dot.ChamberFoul = true;
                Foul = true;
                Storm = false;
                Combined = false;
            }
            if (DrainageTool.StormlineON)
            {
                dot.gameObject.name = "SW" + dot.gameObject.name;
                dot.ChamberStorm = true;
                Foul = false;
                Storm = true;
                Combined = false;

            }
            if (DrainageTool.CombinedlineOn)
            {
                dot.gameObject.name = "Combined" + dot.gameObject.name;
                dot.ChamberCombined = true;
                Foul = false;
                Storm = false;
                Combined = true;
            }
            // This is reached only when one of the outer modes is on. It sets Storm without
            // clearing Foul or Combined.
            if (DrainageTool.isDrain)
            {
                dot.ChamberStorm = true;
                Storm = true;
            }

            if (DrainageTool.Blind)
            {
                dot.gameObject.name = "B-" + dot.gameObject.name;
            }
            // Branch mode is used up by one dot. The flip also swaps attach points in
            // GetAttachPoint.
            if (DrainageTool.Branch)
            {
                isbranched = true;
                DrainageTool.BranchMode = false;


                // Enable flip direction on arrowslines
                arrowlinerenderer.flipDirection = true;
                
            }
        }

        lr.positionCount++;
        // Lineindex counts the dots ever added and never decreases, so the name set above carries
        // the count from before this dot: "line:0" after the first dot.
        Lineindex++;
        dots.Add(dot);
        DrainageTool.Drawing = true; //Still drawing
        ghostmh = FindFirstObjectByType<GhostMH>();
        ghostmh.LastDot = dot.gameObject;
    }
    /// <summary>
    /// This is a bounding-box test, not a distance-to-segment test. For dots at (0,0) and (10,10),
    /// the point (9,1) passes. The tolerance widens the box by 0.001 on each side, so a horizontal
    /// segment still matches points lying on it. Only x and y are compared.
    /// </summary>
    public bool IsPositionBetweenDots(Vector2 position, ChamberProperties dot1, ChamberProperties dot2, float tolerance = 0.001f)
    {
        // Determine the bounds between dots
        Vector2 bounds1 = new Vector2(Mathf.Min(dot1.transform.position.x, dot2.transform.position.x), Mathf.Min(dot1.transform.position.y, dot2.transform.position.y));
        Vector2 bounds2 = new Vector2(Mathf.Max(dot1.transform.position.x, dot2.transform.position.x), Mathf.Max(dot1.transform.position.y, dot2.transform.position.y));

        // Check if the position is within the bounds
        return position.x >= bounds1.x - tolerance && position.x <= bounds2.x + tolerance &&
               position.y >= bounds1.y - tolerance && position.y <= bounds2.y + tolerance;
    }


    public void SetColor(Color color)
    {
        // Reading .material gives this renderer its own material instance, so these edits don't
        // reach other lines that share the asset.
        LineRenderer lineRenderer = GetComponent<LineRenderer>();

        // Get the material instance from the LineRenderer's renderer
        Material material = lineRenderer.material;

        // Update line renderer colors
        lineRenderer.startColor = color;
        lineRenderer.endColor = color;

        // Custom materials get a white _Color that carries only the alpha, and the hue goes to
        // emission. For example, (1,0,0,0.5) gives _Color (1,1,1,0.5) and _EmissionColor
        // (1,0,0,0.5).
        if (!isDefault)
        {
            // Update material properties
            if (material.HasProperty("_Color"))
            {
                Color tempColor = Color.white;
                tempColor.a = color.a;
                material.SetColor("_Color", tempColor);
            }
            else
            {
                Debug.LogWarning("Material does not have _Color property");
            }

            if (material.HasProperty("_EmissionColor"))
            {
                material.SetColor("_EmissionColor", color * 1f);

                // The emission color has no effect unless this keyword is enabled.
                material.EnableKeyword("_EMISSION");
            }
            else
            {
                Debug.LogWarning("Material does not have _EmissionColor property");
            }
        }
        // Reassign the material back to the LineRenderer
        lineRenderer.material = material;
    }

    /// <summary>
    /// Mirrors SetColor: default lines read the vertex alpha, while custom materials read the
    /// _Color alpha that SetColor wrote. Returns 1 when neither property exists.
    /// </summary>
    public float GetLineOpacity()
    {
        LineRenderer lineRenderer = GetComponent<LineRenderer>();
        Material material = lineRenderer.material;

        // Default line renderer colors
        if (isDefault)
        {
            return lineRenderer.startColor.a;
        }

        // Check if the material has the _Color property
        if (material.HasProperty("_Color"))
        {
            return material.GetColor("_Color").a;
        }

        // Check if the material has the _EmissionColor property
        if (material.HasProperty("_EmissionColor"))
        {
            return material.GetColor("_EmissionColor").a;
        }

        // Log a warning if neither property is found
        Debug.LogWarning("Material does not have _Color or _EmissionColor properties. Returning default opacity of 1.");
        return 1f;
        
    }


    
    


    public void LateUpdate()
    {
        // With fewer than two dots nothing is redrawn, and destroyed dots are not pruned either.
        if (dots.Count < 2)
        {
            return;
        }
        if (this == null || gameObject == null || lr == null || lr.Equals(null))  // Check if the LineRenderer or GameObject has been destroyed
        {
            Debug.LogWarning("LineRenderer or GameObject has been destroyed.");
            return;
        }

        if (lr != null)
        {
            float cameraSize = Camera.main.orthographicSize;  // Assuming you're using an orthographic camera
            // InverseLerp clamps to the 0 to 1 range, so a camera size of 50 or less gives width 1
            // and 2000 or more gives 3.5. For example, a size of 1025 maps to 0.5, which gives a
            // width of 2.25.
            float normalizedSize = Mathf.InverseLerp(50f, 2000f, cameraSize);  // Normalize the size between 0 and 1
            float lrWidth = Mathf.Lerp(1f, 3.5f, normalizedSize);  // Scale the width between 1 and 3.5 based on the camera size
            lr.widthMultiplier = lrWidth;
        }

        // Counts the points written this frame. Each add resizes positionCount to index + 1, so
        // the renderer ends up with exactly the points written and any extra points from a longer
        // previous frame are dropped.
        int index = 0;
        List<ChamberProperties> dotsToRemove = new List<ChamberProperties>();

        // Destroyed chambers compare equal to null under Unity's rules. They are collected and
        // removed after the loop, because removing them inside the loop would shift the indices
        // still to be read.
        for (int i = 0; i < dots.Count; i++)
        {
            if (dots[i] == null)
            {
                dotsToRemove.Add(dots[i]);
                continue;
            }

            Vector3 currentPosition = dots[i].transform.position;
            currentPosition.z = 0;

            // Rectangular chambers: the line enters by AttachPointA and leaves by AttachPointB.
            // The first dot draws its centre then B, the last dot draws A then its centre, and
            // middle dots draw A, centre, B. This requires dot.LineControllers to have at least
            // one entry.
            if (dots[i].FIC_Rect_Style || dots[i].SIC_Rect_Style)
            {
                ChamberProperties dot = dots[i];
                bool isFirstDot = dot == dots[0];
                bool isLastDot = dot == dots[dots.Count - 1];

                // Main dot position
                Vector3 mainPosition = dot.transform.position;
                mainPosition.z = 0;

                // Draw lines based on position in the sequence
                if (dot.LineControllers[0] != this)
                {
                    AddPosition(lr, ref index, mainPosition);
                }
                else if (isFirstDot)
                {
                    AddPosition(lr, ref index, mainPosition);

                    if (dot.AttachPointB != null )
                    {
                        Vector3 pointBPosition = dot.AttachPointB.transform.position;
                        pointBPosition.z = 0;
                        AddPosition(lr, ref index, pointBPosition);
                    }
                }
                else if (isLastDot)
                {
                    if (dot.AttachPointA!= null)
                    {
                        Vector3 pointAPosition = dot.AttachPointA.transform.position;
                        pointAPosition.z = 0;
                        AddPosition(lr, ref index, pointAPosition);
                    }

                    AddPosition(lr, ref index, mainPosition);
                }
                else // Middle dots
                {
                    

                    if (dot.AttachPointA != null)
                    {
                        Vector3 pointAPosition = dot.AttachPointA.transform.position;
                        pointAPosition.z = 0;
                        AddPosition(lr, ref index, pointAPosition);
                    }

                    AddPosition(lr, ref index, mainPosition);

                    if (dot.AttachPointB != null)
                    {
                        Vector3 pointBPosition = dot.AttachPointB.transform.position;
                        pointBPosition.z = 0;
                        AddPosition(lr, ref index, pointBPosition);
                    }
                }
            }
            else if (dots[i].HydroBrake_Style || dots[i].Interceptor_Style || dots[i].SepticTank_Style || dots[i].Soakaway_Style)
            {
                // Septic tanks and soakaways add only one attach point and never their centre, so
                // the line stops at the tank's edge. An inactive attach point adds nothing.
                if (dots[i].SepticTank_Style || dots[i].Soakaway_Style)
                {
                    GameObject attachPoint = GetAttachPoint(dots[i], true); // Get Attach Point A or B based on line direction

                    if (attachPoint != null && attachPoint.activeSelf)
                    {
                        Vector3 attachPointPosition = attachPoint.transform.position;
                        attachPointPosition.z = 0;
                        AddPosition(lr, ref index, attachPointPosition);
                    }
                }

                else if (!dots[i].isPointA && !dots[i].isPointB) // If the chamber is not a PointA or PointB itself then we need to find its PointA and PointB
                {
                    // First dot: centre, then the exit point. Last dot: the entry point, then the
                    // centre. In both cases the attach point is skipped when a sibling line
                    // already uses it.
                    if (dots[i] == dots[0] || dots[i] == dots[dots.Count - 1])
                    {
                        if (dots[i] == dots[0])
                        {
                            AddPosition(lr, ref index, currentPosition);

                            

                            GameObject attachPoint = GetAttachPoint(dots[i], false); // Get Attach Point A or B based on line direction


                            if (attachPoint != null)
                            {
                                Vector3 attachPointPosition = attachPoint.transform.position;
                                attachPointPosition.z = 0;
                                AddPositionIfNotUsed(lr, ref index, attachPointPosition, dots[i]);
                            }
                        }
                        else
                        {
                            bool useAttachPointA = true;


                            // When the last chamber's own line is branched and this line is not,
                            // the entry point is AttachPointB rather than A. The flip in
                            // GetAttachPoint is applied after this choice.
                            if (!isbranched && dots[i].line.isbranched)
                            {
                                useAttachPointA = false;
                                
                            }


                            GameObject attachPoint = GetAttachPoint(dots[i], useAttachPointA); // Get Attach Point A or B based on line direction
                            if (attachPoint != null)
                            {
                                Vector3 attachPointPosition = attachPoint.transform.position;
                                attachPointPosition.z = 0;
                                AddPositionIfNotUsed(lr, ref index, attachPointPosition, dots[i]);
                            }

                            AddPosition(lr, ref index, currentPosition);
                        }
                    }
                    else // All other dots
                    {
                        // Middle dots draw A, centre, B without the shared-point check.
                        GameObject attachPointA = GetAttachPoint(dots[i], true);
                        if (attachPointA != null)
                        {
                            Vector3 attachPointAPosition = attachPointA.transform.position;
                            attachPointAPosition.z = 0;
                            AddPosition(lr, ref index, attachPointAPosition);
                        }

                        AddPosition(lr, ref index, currentPosition);

                        GameObject attachPointB = GetAttachPoint(dots[i], false);
                        if (attachPointB != null)
                        {
                            Vector3 attachPointBPosition = attachPointB.transform.position;
                            attachPointBPosition.z = 0;
                            AddPosition(lr, ref index, attachPointBPosition);
                        }
                    }
                }
            }


            else
            {
                // Normal dot, just add its position
                lr.positionCount = index + 1;
                lr.SetPosition(index, currentPosition);
                index++;
            }
        }
        foreach (ChamberProperties dot in dotsToRemove)
        {
            dots.Remove(dot);
        }
    }
    /// <summary>
    /// On a flipped line the request is inverted: asking for A returns AttachPointB, and asking for
    /// B returns AttachPointA. With no arrow renderer there is no flip.
    /// </summary>
    private GameObject GetAttachPoint(ChamberProperties dot, bool useAttachPointA)
    {

        

        if (arrowlinerenderer != null && arrowlinerenderer.flipDirection)
        {
            useAttachPointA = !useAttachPointA;
        }

        return useAttachPointA ? dot.AttachPointA : dot.AttachPointB;
    }

    /// <summary>
    /// Adds the point only if no other line attached to this chamber already has a point within
    /// 0.001 of it, so two lines meeting at a chamber don't both draw through the same attach
    /// point. The other lines' points are whatever they last wrote, from this frame or the previous
    /// one, because the order of LateUpdate between lines is not fixed.
    /// </summary>
    private void AddPositionIfNotUsed(LineRenderer lr, ref int index, Vector3 position,  ChamberProperties dot)
    {
        // Since this script is attached to every single instance of line, and our function needs to reference other line instances and find their correct positions it is important to make sure that this instance, particularly in field where we reference and not assign, that null refs are kept to a minimum and the wrong references are not used when overlapping lines exist
        if (lr == null || gameObject == null)
        {
            return;
        }

        // Check if any ChamberProperties in dot.LineControllers already use the position
        bool positionAlreadyInFIC_List = false;

        foreach (lineController lineController in dot.LineControllers)
        {

            // Skip destroyed or missing line renderers
            if (lineController == null || lineController.lr == null || lineController.lr.Equals(null))
            {
                continue;
            }

            if (lineController.lr != lr)
            {
                int lrPositionCount = lineController.lr.positionCount;
                for (int i = 0; i < lrPositionCount; i++)
                {
                    if (Vector3.Distance(lineController.lr.GetPosition(i), position) < 0.001f)
                    {
                        positionAlreadyInFIC_List = true;
                        break;
                    }
                }
                if (positionAlreadyInFIC_List)
                {
                    break;
                }
            }

        }

        // If the position is not used by another line of this dot, add it to the line renderer
        if (!positionAlreadyInFIC_List)
        {
            lr.positionCount = index + 1;
            lr.SetPosition(index, position);
            index++;
        }
    }
    private void AddPosition(LineRenderer lr, ref int index, Vector3 position)
    {
        lr.positionCount = index + 1;
        lr.SetPosition(index, position);
        index++;
    }
    /// <summary>
    /// The delays let LateUpdate write the new points before the arrows, and then the overlays,
    /// read them.
    /// </summary>
    private IEnumerator UpdateOverlays()
    {
        // wait 0.1 seconds
        yield return new WaitForSeconds(0.1f);
        arrowlinerenderer.UpdateArrows();
        

        yield return new WaitForSeconds(0.1f);

        AddOverlaysScript.UpdateOverlays();

    }

    /// <summary>
    /// When several flags are set, the last check wins, so Combined beats Storm and Storm beats
    /// Foul. With no flag set, LineType keeps its previous value.
    /// </summary>
    public void GetLineType() // Used to pass on the line type as a string value
    {
        if (Foul)
        {
            LineType = "Foul";
        }
        if (Storm)
        {
            LineType = "Storm";
        }
        if (Combined)
        {
            LineType = "Combined";
        }
    }
    public void RebuildOverlays() // This function clears the original set of overlays. Useful after a restylising of lines has altered the flow of the line. The arrow and overlays follow the same line.
    {
        if (AddOverlaysScript == null)
        {
            Debug.LogError("AddOverlaysScript is not assigned.");
            return;
        }
        if (arrowlinerenderer == null)
        {
            Debug.LogError("arrowlinerenderer is not assigned.");
            return;
        }

        StartCoroutine(Rebuild());
    }


    private IEnumerator Rebuild() { // After the.overlays have been cleared, refresh and draw new overlays.
        if (AddOverlaysScript == null)
        {
            Debug.LogError("AddOverlaysScript is not assigned.");
            yield break;
        }
        if (arrowlinerenderer == null)
        {
            Debug.LogError("arrowlinerenderer is not assigned.");
            yield break;
        }
        // Both are cleared first, then the coroutine waits before redrawing them from the updated
        // points.
        AddOverlaysScript.Clear();
        arrowlinerenderer.ClearArrows();

        // Wait briefly to allow the line renderer to update
        yield return new WaitForSeconds(0.2f);

        arrowlinerenderer.UpdateArrows();
        AddOverlaysScript.UpdateOverlays();
    }

    public string GetLineColorAsHEX() // Used to update the hex code displayed in the line properties
    {
        // Gives RGB only, with no alpha and no '#'. For example, red gives "FF0000".
        return ColorUtility.ToHtmlStringRGB(ThisLineRenderer.startColor);
        
    }

    /// <summary>
    /// Splits the line at the first segment whose bounding box contains the overlay. For dots
    /// [0,1,2,3,4] cut between 1 and 2, this line keeps [0,1] and [2,3,4] becomes a new line. Cut
    /// between 0 and 1, this line is destroyed and [1..4] becomes a new line. Cut between 3 and 4,
    /// dot 4 joins no line.
    /// </summary>
    public void RemoveLineSegment(GameObject overlay)
    {
        bool removelineRenderer = false;

        #region Find Dots from clicked blindpoint
        dot1 = null;
        dot2 = null;
        for (int i = 0; i < dots.Count - 1; i++)
        {
            if (IsPositionBetweenDots(overlay.transform.position, dots[i], dots[i + 1]))
            {
                dot1 = dots[i].gameObject;
                dot2 = dots[i + 1].gameObject;
                break;
            }
        }
        if (dot1 == null || dot2 == null)
        {
            Debug.LogError("Unable to find valid dot1 or dot2 for blindpoint connection in lineController.");
            return; // Exit the function if valid dots are not found.
        }
        #endregion
        //Make dots we want to make a connection
        ChamberProperties cd1 = dot1.GetComponent<ChamberProperties>();
        ChamberProperties cd2 = dot2.GetComponent<ChamberProperties>();

        // Fills foundreferences from the full dot list before it is cut.
        FindAllReferencesBetweenDots();

        //Deleting this connection if no other reference points between these dots
        int index = dots.IndexOf(dot1.GetComponent<ChamberProperties>()); // Remove all other dots after dot1
        List<ChamberProperties> dotsAfter = dots.GetRange(index + 1, dots.Count - index - 1);
        dots.RemoveRange(index + 1, dots.Count - index - 1);

        if (dots.Count <= 1)
        {
            ThisLineRenderer.positionCount = 0;
            removelineRenderer = true;
        }

        // Points are set directly to the dot centres here. LateUpdate adds the attach points again
        // once two or more dots remain.
        ThisLineRenderer.positionCount = dots.Count;
        

        if (dots.Count > 1)
        {
            // Update LineRenderer positions to match the remaining dots
            for (int i = 0; i < dots.Count; i++)
            {
                Vector3 position = dots[i].transform.position;
                position.z = 0;
                ThisLineRenderer.SetPosition(i, position);
            }
        }
        RebuildOverlays();

        if (dotsAfter.Count > 1 )
        {

            // The tail is handed over before this object can be destroyed below.
            DrainageTool.CreateLineAfterDot(dotsAfter, this);
        }

        if (removelineRenderer)
        {
            #region leaving in in case
            if (cd1.LineControllers.Contains(this))
            {
                cd1.LineControllers.Remove(this);
            }
            //Same for second dot
            if (cd2.LineControllers.Contains(this))
            {
                cd2.LineControllers.Remove(this);
            }
            #endregion
            // Returns before CleanUpOverlays, since coroutines stop when their object is
            // destroyed.
            Destroy(gameObject);
            return;
        }

        //Once spawned remove any pre-existing left overs after a short delay
        StartCoroutine(CleanUpOverlays());
    }

    private IEnumerator CleanUpOverlays()
    {
        // Wait for the specified delay
        yield return new WaitForSeconds(1f);

        // Execute the cleanup logic
        AddOverlaysScript.CleanUp();
    }

    /// <summary>
    /// A dotNum of 0 returns the segment's first dot, 1 returns the second, and any other value
    /// returns null. This also overwrites the dot1 and dot2 fields.
    /// </summary>
    public GameObject FindNearByDotsByPoint(GameObject point, int dotNum)
    {

        if(point == null) return null;

        dot1 = null;
        dot2 = null;
        for (int i = 0; i < dots.Count - 1; i++)
        {
            if (IsPositionBetweenDots(point.transform.position, dots[i], dots[i + 1]))
            {
                dot1 = dots[i].gameObject;
                dot2 = dots[i + 1].gameObject;
                break;
            }
        }
        if(dot1 == null && dot2 == null) return null;

        if(dotNum == 0)
        {
            return dot1.gameObject;
        }
        if(dotNum == 1)
        {
            return dot2.gameObject;
        }
        return null;
    }

    /// <summary>
    /// The pair is matched in order, so a reference stored as (Dot2, Dot1) is not found. The first
    /// match is returned.
    /// </summary>
    public GameObject FindReferenceBetweenDots(GameObject Dot1, GameObject Dot2)
    {
        foreach (Transform child in ReferenceParent.transform)
        {
            GameObject child1 = child.gameObject;
            ReferenceScript refScript = child1.GetComponent<ReferenceScript>();


            if (refScript != null)
            {
                if (refScript.dot1 == Dot1 && refScript.dot2 == Dot2)
                {
                    return child1;
                }
            }
            else
            {
                Debug.LogWarning("Refscript is Null for " + child.name);
            }
            
        }
        Debug.LogWarning("Unable to find Reference From dots");
        return null;
    }

    public List<ReferenceScript> foundreferences = new List<ReferenceScript>();

    public List<ReferenceScript> FindAllReferencesBetweenDots()
    {
        // Find the references in ReferenceParent
        foundreferences.Clear();
        List<ReferenceScript> references = new List<ReferenceScript>();

        for (int i = 0; i < dots.Count - 1; i++)
        {

            ChamberProperties dot1 = dots[i];
            ChamberProperties dot2 = dots[i + 1];


            // Check each child in the parent
            for (int j = 0; j < ReferenceParent.transform.childCount; j++)
            {
                GameObject child = ReferenceParent.transform.GetChild(j).gameObject;
                ReferenceScript refScript = child.GetComponent<ReferenceScript>();


                if (refScript != null)
                {
                    // Each consecutive pair is matched in order, and every matching child is
                    // collected, not just the first.
                    if (refScript.dot1 == dot1.gameObject && refScript.dot2 == dot2.gameObject)
                    {
                        references.Add(refScript);
                    }
                }
                else
                {
                    Debug.LogWarning("Refscript is Null for " + child.name);
                }
            }
        }

        foundreferences = references;
        Debug.Log("Found References: " + foundreferences.Count);


        return references;
    }

    /// <summary>
    /// When several flags are set, the last check wins, so Hybrid beats Dotted, Dotted beats
    /// Dashed, and Dashed beats Default. Returns an empty string when none are set.
    /// </summary>
    public string GetLineStyleType() // Used to take the string value of the linetype and pass it along to the Line properties for display
    {
        string currentLineType = "";
        if (isDefault)
        {
            currentLineType = "Default";
        }
        if (isDashed)
        {
            currentLineType = "Dashed";

        }
        if (isDotted)
        {
            currentLineType = "Dotted";

        }
        if (isDashDot)
        {
            currentLineType = "Hybrid";
        }

        return currentLineType;
    }


    /// <summary>
    /// Sets the matching flag on this instance and clears none of the others. The helpers receive
    /// lc. An unknown name sets no flag but ChangeLineType still runs. An empty name or a null lc
    /// does nothing.
    /// </summary>
    public void SetLineTypeByString(string linetype, lineController lc)
    {
        LinePropertiesManager LM = FindFirstObjectByType<LinePropertiesManager>();
        if (LM == null)
        {
            Debug.LogWarning("Unable to find script");
            return;
        }

        if (linetype != string.Empty && LM != null && lc != null)
        {
            if (linetype == "Default")
            {
                isDefault = true;
                LM.linetypescript.GetLineType(lc);
            }
            if (linetype == "Dashed")
            {
                isDashed = true;
                LM.linetypescript.GetLineType(lc);

            }
            if (linetype == "Dotted")
            {
                isDotted = true;
                LM.linetypescript.GetLineType(lc);

            }
            if (linetype == "Hybrid")
            {
                isDashDot = true;
                LM.linetypescript.GetLineType(lc);
            }

            LM.linetypescript.ChangeLineType(lc);
        }
    }
}
