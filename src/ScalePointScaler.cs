/*
 * Resizes a UI element from its edge and corner handles, following the grid cursor while a handle
 * is held. Each On...Drag method marks which of eight handles is active and records the cursor
 * position and size at the start. Update then calls ScaleOBJ every frame, which pins the pivot to
 * the opposite side and sets sizeDelta to the start size plus the cursor's travel since the drag
 * began. StopDrag clears the handle, returns the pivot to the centre without moving the element,
 * and restores text box settings. Hover and ExitHover only drive the scale cursor and the pan
 * script's interacting object.
 */
using Ookii.Dialogs;
using TMPro;
using UnityEngine;

public class ScalePointScaler : MonoBehaviour
{
    private RectTransform rect;
    /// <summary>
    /// Smallest width or height, in sizeDelta units, that a drag can produce; ScaleOBJ lowers it
    /// for objects not tagged Shape.
    /// </summary>
    private float minScale = 7.2f;
    private GridManager grid;
    private CursorManager cursorManager;
    private DimensionTool dimensiontool;
    private Toolbar tb;
    private TextBoxScript textboxscript;
    private ShapeTool shapetool;
    private ActionManager actionmanager;
    private RotationScript rotationscript;

    private PanScript panscript;
    [Header("")]
    public Transform TopleftPoint, TopRightPoint, BottomRightPoint, BottomLeftPoint;
    [Header("")]
    public Transform CenterPoint;
    /// <summary>
    /// True from the first ScaleOBJ frame until StopDrag; ExitHover checks it so that leaving a
    /// handle mid-drag keeps the scale cursor and the pan script's interacting object.
    /// </summary>
    public bool isScaling;
    /// <summary>
    /// Grid cursor local position when the current drag began; ScaleOBJ measures total travel from
    /// it.
    /// </summary>
    private Vector3 initialLocalPosition;
    /// <summary>
    /// Width and height captured at drag start; each frame's size is these plus the whole travel,
    /// so per-frame rounding never accumulates.
    /// </summary>
    private float lastrectx, lastrecty;
    /// <summary>
    /// Lets the text box switch to auto sizing and no-wrap only on the first scaling frame of a
    /// drag.
    /// </summary>
    private bool istextbox = false;
    /// <summary>
    /// Which handle is held; each On...Drag method sets exactly one of these and StopDrag clears
    /// all of them.
    /// </summary>
    bool TopLeftDragging, TopDragging, TopRightDragging, RightDragging, BottomRightDragging, BottomDragging, BottomLeftDragging, LeftDragging;
    /// <summary>
    /// Size at drag start, compared in StopDrag to decide whether EditAction is called a second
    /// time.
    /// </summary>
    private Vector2 previousSize;

    /// <summary>
    /// Cursor angle in degrees, set by Hover as the object's z rotation plus the hovered handle's
    /// angle and reused by ScaleOBJ.
    /// </summary>
    private float currentangle = 0;
    // Start is called before the first frame update
    public void Start()
    {
        // Scene-wide managers are found once by type, while TextBoxScript and RotationScript come
        // from this object and may be absent, which is why RotationScript is null-checked before
        // use.
        tb = FindFirstObjectByType<Toolbar>();
        cursorManager = FindFirstObjectByType<CursorManager>();
        rect = GetComponent<RectTransform>();
        grid = FindFirstObjectByType<GridManager>();
        dimensiontool = FindFirstObjectByType<DimensionTool>();
        textboxscript = GetComponent<TextBoxScript>();
        shapetool = FindFirstObjectByType<ShapeTool>();
        actionmanager = FindFirstObjectByType<ActionManager>();
        rotationscript = GetComponent<RotationScript>();
        panscript = FindFirstObjectByType<PanScript>();
    }

    // Update is called once per frame
    public void Update()
    {

        // Each handle maps to the pivot opposite it, where (0,0) is bottom-left: the top-left
        // handle pins the bottom-right corner (1,0) and the top edge pins the bottom centre
        // (0.5,0). Corners resize both axes, edges only one.
        if (TopLeftDragging == true)
        {
            ScaleOBJ(1, 0, true);
        }
        if (TopDragging == true)
        {
            ScaleOBJ(0.5f, 0, false);
        }
        if (TopRightDragging == true)
        {
            ScaleOBJ(0, 0, true);
        }
        if (RightDragging == true)
        {
            ScaleOBJ(0, 0.5f, false);
        }
        if (BottomRightDragging == true)
        {
            ScaleOBJ(0, 1, true);
        }
        if (BottomDragging == true)
        {
            ScaleOBJ(0.5f, 1, false);
        }
        if (BottomLeftDragging == true)
        {
            ScaleOBJ(1, 1, true);
        }
        if (LeftDragging == true)
        {
            ScaleOBJ(1, 0.5f, false);
        }
    }


    /// <summary>
    /// Pins the given pivot and resizes toward the cursor; the pivot change is offset by moving the
    /// position, so the pinned side stays still while the far side follows the cursor.
    /// </summary>
    private void ScaleOBJ(float anchorX, float anchorY, bool iscorner)
    {
        // Evaluates to 3.6, and the new value stays on this instance for later drags.
        if (gameObject.tag != "Shape"){
            minScale = 30f * 3 / 25;
        }

        // Shows the scale cursor at the current angle only while the cursor is in its default
        // state and the dimension tool is off.
        if (cursorManager != null)
        {
            if (cursorManager.isDefault && !dimensiontool.isDimensionTool)
            {
                cursorManager.scaleCursor(currentangle);
            }
        }
        if (gameObject.tag == "TextBox")
        {
            // Auto sizing with no wrapping lets the text follow the box while it is dragged;
            // StopDrag turns auto sizing back off.
            if (!istextbox)
            {
                textboxscript.TextBoxField.textComponent.enableAutoSizing = true;
                textboxscript.TextBoxField.textComponent.textWrappingMode = TextWrappingModes.NoWrap;
                istextbox = true;
            }

        }
        isScaling = true;
        // A RectTransform is positioned by its pivot, so moving the pivot would shift the drawn
        // rect unless position moves by the same scaled offset. Example: width 100, localScale 1,
        // pivot x going from 0.5 to 1 gives offset 0.5 and a shift of 50 to the right. Once the
        // pivot equals the anchor, later frames get a zero shift.
        Vector2 offset = new Vector2(anchorX - rect.pivot.x, anchorY - rect.pivot.y);
        Vector3 delta = new Vector3(offset.x * rect.rect.width * transform.localScale.x, offset.y * rect.rect.height * transform.localScale.y, 0);
        rect.pivot = new Vector2(anchorX, anchorY);
        delta = Quaternion.Euler(0, 0, transform.eulerAngles.z) * delta; // Apply rotation
        rect.position += delta;

        if (iscorner) // For corner movement
        {
            // Cursor travel since drag start, turned by minus the object's z angle into its
            // unrotated frame so x and y line up with width and height.
            Vector3 cursorDeltaPosition = grid.cursor.transform.localPosition - initialLocalPosition;
            cursorDeltaPosition = (Quaternion.Euler(0, 0, -transform.eulerAngles.z) * cursorDeltaPosition);
            // Where the dragged handle is on the left (pivot x 1) or bottom (pivot y 1), travel in
            // the negative direction means growth, so that axis is negated. Example: bottom-left
            // drag pins (1,1); moving the cursor 10 left and 10 down gives (-10,-10), flipped to
            // (+10,+10), so both sides grow by 10.
            if (anchorX == 1f && anchorY == 1f)
            {
                cursorDeltaPosition.x *= -1;
                cursorDeltaPosition.y *= -1;
            }
            if (anchorX == 0 && anchorY == 1f)
            {
                cursorDeltaPosition.y *= -1;
            }
            if (anchorX == 1 && anchorY == 0f)
            {
                cursorDeltaPosition.x *= -1;
            }
            float newRectX = cursorDeltaPosition.x + lastrectx;
            float newRectY = cursorDeltaPosition.y + lastrecty;
            // Clamping holds each side at minScale or more, so dragging past the pinned side stops
            // at the minimum instead of going negative.
            newRectX = Mathf.Max(newRectX, minScale);
            newRectY = Mathf.Max(newRectY, minScale);
            rect.sizeDelta = new Vector2(newRectX, newRectY);
        }
        else // For edge movement
        {
            Vector3 cursorDeltaPosition = grid.cursor.transform.localPosition - initialLocalPosition;
            cursorDeltaPosition = (Quaternion.Euler(0, 0, -transform.eulerAngles.z) * cursorDeltaPosition);
            // Edge handles change one axis and keep the other from the current sizeDelta.
            if (anchorX == 0.5f) // For top and bottom edges
            {
                if (anchorY == 1f)
                {
                    cursorDeltaPosition.y *= -1;
                }

                float newRecty = cursorDeltaPosition.y + lastrecty;
                newRecty = Mathf.Max(newRecty, minScale);
                rect.sizeDelta = new Vector2(rect.sizeDelta.x, newRecty);
            }
            // A pivot x of 1 means the left edge is being dragged, so leftward travel is negated
            // into growth.
            if (anchorX == 0 || anchorX == 1) // For left and right edges
            {
                if (anchorX == 1)
                {
                    cursorDeltaPosition.x *= -1;
                }
                float newRectx = cursorDeltaPosition.x + lastrectx;
                newRectx = Mathf.Max(newRectx, minScale);
                rect.sizeDelta = new Vector2(newRectx, rect.sizeDelta.y);
            }
        }
    }

    /// <summary>
    /// Starts a top-left drag; every handle method repeats the same steps: select one flag,
    /// snapshot the cursor and size that ScaleOBJ measures from, claim the pan script's interacting
    /// object, call EditAction, and turn rotation off during the resize.
    /// </summary>
    public void OnTopLeftDrag()
    {
        TopLeftDragging = true;
        TopDragging = false;
        TopRightDragging = false;
        RightDragging = false;
        BottomRightDragging = false;
        BottomDragging = false;
        BottomLeftDragging = false;
        LeftDragging = false;
        // Must be taken before the first ScaleOBJ frame, otherwise travel is measured from an
        // earlier drag's position and the rect jumps.
        initialLocalPosition = grid.cursor.transform.localPosition;
        lastrectx = rect.sizeDelta.x;
        lastrecty = rect.sizeDelta.y;
        panscript.InteractingObj = gameObject;
        previousSize = gameObject.GetComponent<RectTransform>().sizeDelta;
        actionmanager.EditAction(gameObject);
        // RotationScript may not exist on this object.
        if (rotationscript != null)
        {
            rotationscript.DisableRotate();
        }
    }

    public void OnTopDrag()
    {
        TopLeftDragging = false;
        TopDragging = true;
        TopRightDragging = false;
        RightDragging = false;
        BottomRightDragging = false;
        BottomDragging = false;
        BottomLeftDragging = false;
        LeftDragging = false;
        initialLocalPosition = grid.cursor.transform.localPosition;
        lastrectx = rect.sizeDelta.x;
        lastrecty = rect.sizeDelta.y;
        panscript.InteractingObj = gameObject;
        previousSize = gameObject.GetComponent<RectTransform>().sizeDelta;
        actionmanager.EditAction(gameObject);
        if (rotationscript != null)
        {
            rotationscript.DisableRotate();
        }
    }
    public void OnTopRightDrag()
    {
        TopLeftDragging = false;
        TopDragging = false;
        TopRightDragging = true;
        RightDragging = false;
        BottomRightDragging = false;
        BottomDragging = false;
        BottomLeftDragging = false;
        LeftDragging = false;
        initialLocalPosition = grid.cursor.transform.localPosition;
        lastrectx = rect.sizeDelta.x;
        lastrecty = rect.sizeDelta.y;

        panscript.InteractingObj = gameObject;
        previousSize = gameObject.GetComponent<RectTransform>().sizeDelta;
        actionmanager.EditAction(gameObject);

        if (rotationscript != null)
        {
            rotationscript.DisableRotate();
        }
    }

    public void OnRightDrag()
    {
        TopLeftDragging = false;
        TopDragging = false;
        TopRightDragging = false;
        RightDragging = true;
        BottomRightDragging = false;
        BottomDragging = false;
        BottomLeftDragging = false;
        LeftDragging = false;
        initialLocalPosition = grid.cursor.transform.localPosition;
        lastrectx = rect.sizeDelta.x;
        lastrecty = rect.sizeDelta.y;
        panscript.InteractingObj = gameObject;
        previousSize = gameObject.GetComponent<RectTransform>().sizeDelta;
        actionmanager.EditAction(gameObject);
        if (rotationscript != null)
        {
            rotationscript.DisableRotate();
        }
    }

    public void OnBottomRightDrag()
    {
        TopLeftDragging = false;
        TopDragging = false;
        TopRightDragging = false;
        RightDragging = false;
        BottomRightDragging = true;
        BottomDragging = false;
        BottomLeftDragging = false;
        LeftDragging = false;
        initialLocalPosition = grid.cursor.transform.localPosition;
        lastrectx = rect.sizeDelta.x;
        lastrecty = rect.sizeDelta.y;

        panscript.InteractingObj = gameObject;
        previousSize = gameObject.GetComponent<RectTransform>().sizeDelta;
        actionmanager.EditAction(gameObject);

        if (rotationscript != null)
        {
            rotationscript.DisableRotate();
        }
    }

    public void OnBottomDrag()
    {
        TopLeftDragging = false;
        TopDragging = false;
        TopRightDragging = false;
        RightDragging = false;
        BottomRightDragging = false;
        BottomDragging = true;
        BottomLeftDragging = false;
        LeftDragging = false;
        initialLocalPosition = grid.cursor.transform.localPosition;
        lastrectx = rect.sizeDelta.x;
        lastrecty = rect.sizeDelta.y;
        panscript.InteractingObj = gameObject;
        previousSize = gameObject.GetComponent<RectTransform>().sizeDelta;
        actionmanager.EditAction(gameObject);
        if (rotationscript != null)
        {
            rotationscript.DisableRotate();
        }
    }

    public void OnBottomLeftDrag()
    {
        TopLeftDragging = false;
        TopDragging = false;
        TopRightDragging = false;
        RightDragging = false;
        BottomRightDragging = false;
        BottomDragging = false;
        BottomLeftDragging = true;
        LeftDragging = false;
        initialLocalPosition = grid.cursor.transform.localPosition;
        lastrectx = rect.sizeDelta.x;
        lastrecty = rect.sizeDelta.y;

        panscript.InteractingObj = gameObject;
        previousSize = gameObject.GetComponent<RectTransform>().sizeDelta;
        actionmanager.EditAction(gameObject);

        if (rotationscript != null)
        {
            rotationscript.DisableRotate();
        }
    }

    public void OnLeftDrag()
    {
        TopLeftDragging = false;
        TopDragging = false;
        TopRightDragging = false;
        RightDragging = false;
        BottomRightDragging = false;
        BottomDragging = false;
        BottomLeftDragging = false;
        LeftDragging = true;
        initialLocalPosition = grid.cursor.transform.localPosition;
        lastrectx = rect.sizeDelta.x;
        lastrecty = rect.sizeDelta.y;
        panscript.InteractingObj = gameObject;
        previousSize = gameObject.GetComponent<RectTransform>().sizeDelta;
        actionmanager.EditAction(gameObject);
        if (rotationscript != null)
        {
            rotationscript.DisableRotate();
        }
    }

    /// <summary>
    /// Ends any drag and undoes the temporary pivot and text box changes made while scaling.
    /// </summary>
    public void StopDrag()
    {
        TopLeftDragging = false;
        TopDragging = false;
        TopRightDragging = false;
        RightDragging = false;
        BottomRightDragging = false;
        BottomDragging = false;
        BottomLeftDragging = false;
        LeftDragging = false;
        initialLocalPosition = grid.cursor.transform.localPosition;
        isScaling = false;
        cursorManager.Default();
        // Must run before the pivot is reset, because it reads the pivot that ScaleOBJ left in
        // place.
        AdjustForPivotChange(rect.pivot.x, rect.pivot.y); // Adjust position after pivot change
        rect.pivot = new Vector2(0.5f, 0.5f);
        // Restores text box sizing switched on during the drag, then lets the text box script
        // refit its font and size and send the result on.
        if (gameObject.tag == "TextBox")
        {
            textboxscript.TextBoxField.textComponent.enableAutoSizing = false;
            textboxscript.SetTextFontsize();

            textboxscript.UpdateSize();
            textboxscript.SendToEditor();
            istextbox = false;
        }
        // Releases the interacting object only if this element still holds it.
        if(panscript.InteractingObj == gameObject)
        {
            panscript.InteractingObj = null;
        }

        // EditAction is called again only when the size actually changed during the drag.
        if(gameObject.GetComponent<RectTransform>().sizeDelta != previousSize)
        {
            actionmanager.EditAction(gameObject);
        }
    }

    /// <summary>
    /// Takes the hovered handle's angle; ignored while the dimension tool is active.
    /// </summary>
    public void Hover(int angle)
    {
        if (dimensiontool.isDimensionTool)
        {
            return;
        }
        panscript.InteractingObj = gameObject;
        currentangle = angle;
        if (!dimensiontool.isDimensionTool)
        {
            // Adding the object's own z rotation makes the cursor angle follow the object when it
            // is rotated.
            currentangle = gameObject.transform.rotation.eulerAngles.z;
            currentangle += angle;
            cursorManager.scaleCursor(currentangle);
        }

    }
    /// <summary>
    /// Leaves the cursor and interacting object alone during a drag, since StopDrag resets both.
    /// </summary>
    public void ExitHover()
    {
        if (!isScaling && !dimensiontool.isDimensionTool)
        {
            cursorManager.Default();
        }
        if (!isScaling && panscript.InteractingObj == gameObject)
        {
            panscript.InteractingObj = null;
        }
    }
    /// <summary>
    /// Moves the position so the rect stays put when the pivot returns from (anchorX, anchorY) to
    /// the centre, the inverse of the shift in ScaleOBJ. Example: width 80, scale 1, pivot x 0
    /// gives offset 0.5 and a move of 40 to the right.
    /// </summary>
    private void AdjustForPivotChange(float anchorX, float anchorY)
    {
        Vector2 offset = new Vector2(0.5f - anchorX, 0.5f - anchorY);
        Vector3 delta = new Vector3(offset.x * rect.rect.width * transform.localScale.x,
                                     offset.y * rect.rect.height * transform.localScale.y, 0);
        delta = Quaternion.Euler(0, 0, transform.eulerAngles.z) * delta; // Apply rotation
        rect.position += delta;
    }
}
