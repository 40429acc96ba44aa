/*
 * Handles locking, unlocking and deleting the plot held in currentplot, and hit-tests a world
 * point against that plot's outline. Locking hides and disables every outline point, hides the
 * rotation button, clears the toolbar selection and restyles the lock button; unlocking re-enables
 * the points and restyles it back. Both then pass the plot to its shape editor. SetPromptLock and
 * SetPromptUnlock change only the flag and the button's look. Deletion runs in two steps:
 * PlotDeletePrompt shows a confirmation, and PlotConfirmDelete destroys the plot. Start expects a
 * Toolbar on the same GameObject, because most methods go through it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class PlotManager : MonoBehaviour
{
    
    [Header("Current Plot")]
    public bool islocked;
    /// <summary>
    /// The plot the lock and delete actions apply to. Every method checks it for null before
    /// touching it, except the hit test, which is given its LineGenerator directly.
    /// </summary>
    public MeshClickHandler currentplot;
    
    [Header("Prompts")]
    public Sprite unlocked;
    public Sprite locked;
    public TextMeshProUGUI lockprompt;
    public GameObject LockPlotOption;
    public GameObject PlotDeleteCheck;
    

    private SaveManager saveManager;
    private Toolbar toolBar;

    /// <summary>
    /// Both panels start hidden, so neither the lock option nor the delete confirmation shows until
    /// code elsewhere activates it.
    /// </summary>
    public void Start()
    {
        toolBar = GetComponent<Toolbar>();
        saveManager = FindFirstObjectByType<SaveManager>();
        LockPlotOption.SetActive(false);
        PlotDeleteCheck.SetActive(false);
    }

    /// <summary>
    /// This only acts while the lock option is already showing, so it can keep it shown or hide it,
    /// never reveal it. It stays visible only while the toolbar grid's world position lies inside
    /// the current plot and is not covered by a sibling drawn above it.
    /// </summary>
    public void SetLockPlotOptionVisibility()
    {
        if (LockPlotOption.activeSelf)
        {
            PlotManager plotmanager = FindFirstObjectByType<PlotManager>();
            if (currentplot != null)
            {
                if(plotmanager.IsPointInMesh(toolBar.grid.worldPosition, currentplot.gameObject.GetComponent<LineGenerator>()))
                {
                    LockPlotOption.SetActive(true);
                }else
                {
                    LockPlotOption.SetActive(false);
                }
            }else{
                LockPlotOption.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Calling this on a locked plot unlocks it, so one button toggles both ways.
    /// </summary>
    public void LockPlot()
    {
        if (islocked)
        {
            UnlockPlot();
            return;
        }

        if (currentplot != null)
        {
            // IsSelected is cleared before Deselect(false) so the handler is no longer flagged as
            // selected when it deselects.
            currentplot.IsSelected = false;
            islocked = true;
            currentplot.islocked = true;
            currentplot.Deselect(false);
            LineGenerator linegen = currentplot.gameObject.GetComponent<LineGenerator>();
            if (linegen != null)
            {
                linegen.RotationButton.SetActive(false);
                // Hiding each point's Image and disabling its PlotPointScript stops the vertices
                // being seen, clicked or dragged while locked.
                foreach (GameObject point in linegen.Points)
                {
                    point.GetComponent<Image>().enabled = false;
                    point.GetComponent<PlotPointScript>().enabled = false;
                }
            }

            if (LockPlotOption != null)
            {
                var button = LockPlotOption.GetComponent<Button>();
                button.image.sprite = locked;
                lockprompt.text = "Unlock Plot";
                ColorBlock colors = button.colors;
                // Locked uses a fully opaque white tint, and unlocked uses white at 0.3 alpha, so
                // the button looks solid only while the plot is locked.
                colors.normalColor = Color.white;
                button.colors = colors;
            }
             
            toolBar.objectSelect.Selected = null;
            currentplot.GetComponent<MeshClickHandler>().shape_editor.SendShape(currentplot.gameObject);
        }
    }

    /// <summary>
    /// Reverses LockPlot but leaves the rotation button and toolbar selection as they are. The
    /// points come back visible and draggable.
    /// </summary>
    public void UnlockPlot()
    {
        islocked = false;
        if (currentplot != null)
        {
            currentplot.islocked = false;
            LineGenerator linegen = currentplot.gameObject.GetComponent<LineGenerator>();
            if (linegen != null)
            {
                foreach (GameObject point in linegen.Points)
                {
                    point.GetComponent<PlotPointScript>().enabled = true;
                    point.GetComponent<Image>().enabled = true;
                }
            }

            if (LockPlotOption != null)
            {
                var button = LockPlotOption.GetComponent<Button>();
                button.image.sprite = unlocked;
                Color nc = Color.white;
                nc.a = 0.3f;
                lockprompt.text = "Lock Plot";
                ColorBlock colors = button.colors;
                colors.normalColor = nc;
                button.colors = colors;
            }
            
            currentplot.GetComponent<MeshClickHandler>().shape_editor.SendShape(currentplot.gameObject);
        }
    }

    /// <summary>
    /// Changes only the flag and the button look, guarded so repeated calls do nothing. The plot's
    /// points are not touched.
    /// </summary>
    public void SetPromptUnlock()
    {
        if (LockPlotOption != null)
        {
            if (islocked)
            {
                islocked = false;
                var button = LockPlotOption.GetComponent<Button>();
                button.image.sprite = unlocked;
                Color color = Color.white;
                color.a = 0.3f;
                lockprompt.text = "Lock Plot";
                ColorBlock colors = button.colors;
                colors.normalColor = color;
                button.colors = colors;
            }
            
        }
    }

    /// <summary>
    /// Along with the lock look, this clears the panner's interacting object and the toolbar
    /// selection. No point is left mid-interaction once the prompt reads as locked.
    /// </summary>
    public void SetPromptLock()
    {
        if (LockPlotOption != null)
        {
            if (!islocked)
            {
                islocked = true;
                var button = LockPlotOption.GetComponent<Button>();
                button.image.sprite = locked;
                lockprompt.text = "Unlock Plot";
                ColorBlock colors = button.colors;
                colors.normalColor = Color.white;
                button.colors = colors;
                toolBar.panner.InteractingObj = null;
                toolBar.objectSelect.Selected = null;
            }
            
        }
    }

    public void PlotDeletePrompt()
    {
        PlotDeleteCheck.SetActive(true);
        LockPlotOption.SetActive(false);
    }

    /// <summary>
    /// The confirmation panel is hidden and the style editor is closed before the plot is
    /// destroyed. The SaveManager is found again if Start's lookup failed, so the unsaved flag is
    /// still set when possible. Unity's Destroy takes effect at the end of the frame, so
    /// currentplot stays non-null during the rest of this call.
    /// </summary>
    public void PlotConfirmDelete()
    {
        PlotDeleteCheck.SetActive(false);
        toolBar.styleEditor.ExitStyleEditor();
        
        if (saveManager == null)
        {
            saveManager = FindFirstObjectByType<SaveManager>();
        }
        
        if (saveManager != null)
        {
            saveManager.hasUnsavedChanges = true;
        }
        
        if(currentplot != null){
            Destroy(currentplot.gameObject);
        }
        toolBar.ExitMenu(false);
        LockPlotOption.SetActive(false);
    }

    /// <summary>
    /// Returns true only when the point falls inside linegen's own outline and no active sibling
    /// placed after it in the hierarchy also contains the point. Siblings under the same parent are
    /// scanned, but only the entry that is linegen itself can produce true. A null linegen, or an
    /// outline with no LineRenderer positions, gives false.
    /// </summary>
    public bool IsPointInMesh(Vector3 worldPoint, LineGenerator linegen)
{
    if (linegen == null)
    {
        return false;
    }

    foreach (Transform child in linegen.gameObject.transform.parent)
    {
        List<Vector3> polygonPoints = new List<Vector3>();
        LineGenerator linegenobj = child.gameObject.GetComponent<LineGenerator>();

        if (linegenobj.LR != null && linegenobj.LR.positionCount > 0)
        {
            // The LineRenderer's current positions are copied into a list and serve as the
            // polygon's vertices in order.
            Vector3[] positions = new Vector3[linegenobj.LR.positionCount];
            linegenobj.LR.GetPositions(positions);
            foreach (var point in positions)
            {
                polygonPoints.Add(point);
            }

           
            if (IsPointInPolygon(worldPoint, polygonPoints) &&
                linegenobj.gameObject == linegen.gameObject)
            {
                if (IsPointInOtherMeshes(worldPoint, linegen))
                {
                    return false; 
                }
                return true;
            }
        }
    }
    return false;
}

    
    /// <summary>
    /// Even-odd ray-casting test that uses only x and y, so z is ignored. Each edge crossing the
    /// horizontal line through the point, to the right of it, flips the result. For a square
    /// (0,0),(2,0),(2,2),(0,2) and point (1,1), only the edges at x=0 and x=2 cross y=1. Only x=2
    /// lies to the right, so one flip gives true. An empty list gives false.
    /// </summary>
    public bool IsPointInPolygon(Vector3 point, List<Vector3> polygon)
    {
        int polygonLength = polygon.Count;
        bool inside = false;

        for (int i = 0, j = polygonLength - 1; i < polygonLength; j = i++)
        {
            // The first condition holds only when the edge's two ends lie on opposite sides of
            // point.y. A horizontal edge never passes it, so the division below never has a zero
            // divisor.
            if (polygon[i].y > point.y != polygon[j].y > point.y && 
                point.x < (polygon[j].x - polygon[i].x) * (point.y - polygon[i].y) / (polygon[j].y - polygon[i].y) + polygon[i].x)
            {
                inside = !inside;
            }
        }

        return inside;
    }


    /// <summary>
    /// Reports true when an active sibling other than linegen contains the point and sits later in
    /// the parent's child order. In Unity UI, later siblings draw on top, so such a sibling covers
    /// this plot at that point. Containing siblings that sit earlier are skipped.
    /// </summary>
    private bool IsPointInOtherMeshes(Vector3 worldPoint, LineGenerator linegen)
{
    foreach (Transform sibling in linegen.gameObject.transform.parent)
    {
        if (sibling.gameObject.activeSelf && sibling != linegen.transform)
        {
            LineGenerator siblingGen = sibling.gameObject.GetComponent<LineGenerator>();
            List<Vector3> polygonPoints = new List<Vector3>();

            if (siblingGen.LR != null && siblingGen.LR.positionCount > 0)
            {
                Vector3[] positions = new Vector3[siblingGen.LR.positionCount];
                siblingGen.LR.GetPositions(positions);
                foreach (var point in positions)
                {
                    polygonPoints.Add(point);
                }

                if (IsPointInPolygon(worldPoint, polygonPoints))
                {
                  
                    if (CompareSiblingOrder(linegen.transform, sibling))
                    {
                        return true;
                        
                    }
                    else
                    {
                        continue;
                    }
                }
            }
        }
    }
    return false;
}

 /// <summary>
 /// True when transform1's sibling index is lower than transform2's. Either argument being null
 /// gives false.
 /// </summary>
 private bool CompareSiblingOrder(Transform transform1, Transform transform2)
{
    if (transform1 == null || transform2 == null) 
    {
        return false;
    }

    FindCommonParent(transform1, transform2);

    return transform1.GetSiblingIndex() < transform2.GetSiblingIndex();
}
/// <summary>
/// Builds each transform's chain from itself up to the root, nearest first. It returns the first
/// entry of transform1's chain that also appears in transform2's, which is the nearest shared
/// ancestor. If the roots differ, it returns null. The cost is the product of the two chain
/// lengths.
/// </summary>
private Transform FindCommonParent(Transform transform1, Transform transform2)
{
    if (transform1 == null || transform2 == null) 
    {
        return null;
    }

    Transform commonParent = null;
    List<Transform> ancestors1 = new List<Transform>();
    List<Transform> ancestors2 = new List<Transform>();

    for (Transform p = transform1; p != null; p = p.parent)
    {
        ancestors1.Add(p);
    }

    for (Transform p = transform2; p != null; p = p.parent)
    {
        ancestors2.Add(p);
    }

    for (int i = 0; i < ancestors1.Count; i++)
    {
        for (int j = 0; j < ancestors2.Count; j++)
        {
            if (ancestors1[i] == ancestors2[j])
            {
                commonParent = ancestors1[i];
                break;
            }
        }
        if (commonParent != null)
        {
            break;
        }
    }

    return commonParent;
}

}
