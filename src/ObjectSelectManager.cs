using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the current selection and copies it on Ctrl+D. Objects tagged Chamber are never
/// duplicated.
/// </summary>
public class ObjectSelectManager : MonoBehaviour
{
    [Header("Currently Selected")]
    public GameObject Selected = null;
    
    private string ObjectName;
    private GridManager grid;
    private MessagePromptScript prompt;
    
    void Start()
    {
        grid = FindFirstObjectByType<GridManager>();
        prompt = FindFirstObjectByType<MessagePromptScript>();
    }

    public void SetTarget(GameObject target)
    {
        // A null target is ignored, so SetTarget(null) keeps the previous selection instead of
        // clearing it.
        if (target != null)
        {
            Selected = target;
        }
    }
    void Update()
    {
        // Check if the selected object is still active, if not, clear it
        if (Selected != null && !Selected.activeInHierarchy)
        {
            // This check runs before the shortcut check, so a Ctrl+D in the same frame never
            // copies an object that has just been hidden.
            Debug.LogWarning("Selected object is no longer active, clearing.");
            Selected = null;
        }
        
        // Only trigger duplicate if Ctrl is held + Duplicate key is currently pressed
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            // GetKeyDown is true only on the frame the key goes down, so holding Ctrl+D makes one
            // copy, not one per frame.
            if (Input.GetKeyDown(KeyCode.D))
            {
                DuplicateObject();
            }
        }
    }
    
    public void DuplicateObject()
    {
        grid = FindFirstObjectByType<GridManager>();
        // Check if the currently selected object is a Chamber - if so, don't allow duplication
        if (Selected != null && !Selected.CompareTag("Chamber"))
        {
            if (Selected.CompareTag("LineSegmentE"))
            {
                // A LineSegmentE sits two levels below the object that owns it. The selection
                // moves up to that grandparent, so the whole line is copied and stays selected
                // afterwards. Both parents must exist.
                Selected = Selected.transform.parent.transform.parent.gameObject;
                Debug.Log("Selected Parent!");
            }
            
            GameObject object_copy = Instantiate(Selected, Selected.transform.localPosition, Quaternion.identity, Selected.transform.parent);
            object_copy.name = Selected.name;
            // Instantiate was given identity rotation, so the original's world rotation is applied
            // here. Position is overwritten later by TransformDuplicate.
            object_copy.transform.rotation = Selected.transform.rotation;
            object_copy.SetActive(true);
            prompt.SendPrompt("Duplicated [" + (Selected.name) + "]", true, true);
            // This must run while Selected is still the original, because TransformDuplicate reads
            // its position and LineDrawController.
            TransformDuplicate(object_copy);
            
            if (object_copy.CompareTag("Plot"))
            {
                
                LineGenerator origGen = Selected.GetComponent<LineGenerator>();
                LineGenerator newGen = object_copy.GetComponent<LineGenerator>();

                if (origGen != null && newGen != null && origGen.CurrentMaterial != null)
                {
                    // Drawing one order above the original keeps the copy visible on top.
                    newGen.sortingOrder = origGen.sortingOrder + 1;
                    // The copy gets its own material instance, so changing the copy's colour
                    // leaves the original unchanged.
                    newGen.CurrentMaterial = new Material(origGen.CurrentMaterial);
                    newGen.KeepMeshColour = true; // enable runtime color updates
                    newGen.GenerateMesh();        // regenerate mesh with new color
                }
            }
        }
    }
    
    // Alters the position of the duplicate based on the object type
    private void TransformDuplicate(GameObject duplicate)
    {
        Vector3 selected = Selected.transform.localPosition;
        selected.z = 0;
        
        if (duplicate.CompareTag("Shape"))
        {
            RectTransform rect = duplicate.GetComponent<RectTransform>();
            rect.pivot = new Vector2(0f, 1f);
            
            duplicate.transform.localPosition = grid.cursor.transform.localPosition;
            
            // Pivot (0,1) gives an offset of (0.5,-0.5). For a 200x100 box at scale 1 the position
            // moves by (100,-50), rotated by the box's Z angle. After that shift, restoring the
            // centre pivot leaves the top-left corner at the cursor.
            AdjustForPivotChange(rect.pivot.x, rect.pivot.y, rect);
            rect.pivot = new Vector2(0.5f, 0.5f);
        }
        else if (duplicate.CompareTag("Asset") ||
                 duplicate.CompareTag("Road") ||
                 duplicate.CompareTag("Plot"))
        {
            duplicate.transform.localPosition = grid.cursor.transform.localPosition;
        }
        else if (duplicate.CompareTag("TextBox"))
        {
            // A TextBox is placed one box-size away from the original, on the side where the
            // cursor is, along whichever axis the cursor is farther on. Equal distances go to the
            // vertical branch.
            Vector3 size = duplicate.GetComponent<RectTransform>().sizeDelta;
            Vector3 cursorPos = grid.cursor.transform.localPosition;
            Vector3 pos = duplicate.transform.position;
            pos.z = 0;

            // Determine if left/right or up/down is closer
            if (Mathf.Abs(cursorPos.x - duplicate.transform.position.x) > Mathf.Abs(cursorPos.y - duplicate.transform.position.y))
            {
                if (cursorPos.x > duplicate.transform.position.x)
                {
                    pos.x += size.x;
                }
                else
                {
                    pos.x -= size.x;
                }
            }
            else
            {
                if (cursorPos.y > duplicate.transform.position.y)
                {
                    pos.y += size.y;
                }
                else
                {
                    pos.y -= size.y;
                }
            }
            duplicate.transform.localPosition = pos;
        }
        else if (duplicate.CompareTag("LineShape"))
        {
            // 1) Grab the original and the clone
            LineDrawController orig    = Selected.GetComponent<LineDrawController>();
            LineDrawController dupClone = duplicate.GetComponent<LineDrawController>();

            if (orig != null && dupClone != null && orig.Points.Count > 0)
            {
                // 2) First, clear the clone’s local offset so GetOffset() recomputes
                dupClone.transform.localPosition = Vector3.zero;

                // 3) Compute how far the original’s first-point was from its own origin
                Vector3 origFirst    = orig.Points[0].transform.position;
                // World position is used, with z dropped so the moved points stay in the drawing
                // plane.
                Vector3 cursorWorld  = grid.cursor.transform.position;
                Vector3 cursorLocal = cursorWorld;
                cursorLocal.z = 0;

                // 4) Translate every clone point by that delta,
                //    lining up clone.Points[0] under the cursor.
                Vector3 worldDelta   = cursorLocal - origFirst;
                foreach (var p in dupClone.Points)
                    p.transform.position += worldDelta;

                // 5) Rebuild that clone’s lines & handles under its new offset
                dupClone.RebuildLineButtons();
            }
        }
    }

    // Helper method to adjust position for pivot changes
    private void AdjustForPivotChange(float anchorX, float anchorY, RectTransform rect)
    {
        // Calculate the pivot offset
        Vector2 pivotOffset = new Vector2(0.5f - anchorX, 0.5f - anchorY);
        
        // Calculate the position shift
        Vector3 positionShift = new Vector3(
            pivotOffset.x * rect.rect.width * rect.localScale.x,
            pivotOffset.y * rect.rect.height * rect.localScale.y,
            0
        );
        
        // Apply rotation to the position shift
        positionShift = Quaternion.Euler(0, 0, rect.eulerAngles.z) * positionShift;
        
        // Adjust the position
        rect.position += positionShift;
    }
    
    // Helper method to check if an object has a tag that can be duplicated
    private bool IsDuplicableTag(GameObject obj)
    {
        return obj.CompareTag("Shape") ||
               obj.CompareTag("TextBox") ||
               obj.CompareTag("Asset") ||
               obj.CompareTag("Road") ||
               obj.CompareTag("Plot");
    }
}
