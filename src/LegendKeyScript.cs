/*
 * Lets the user reorder one legend key by dragging it up or down inside its parent area, and lets
 * the user delete it. Drag turns off the parent's grid layout and fades the key. While isDragging
 * is set, Update moves the key with the mouse and lights the above or below prompt of any other
 * key under it. Drop reads those prompts to pick a new index in the LegendScript's shared
 * LegendList, reinserts the key there and reorders the siblings to match. Bounds and the mouse
 * offset are screen-space values, recomputed whenever either RectTransform changes.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LegendKeyScript : MonoBehaviour
{

    [Header("")]
    public GameObject AbovePrompt;
    /// <summary>
    /// Counterpart for the lower half, which Drop reads as "insert below this key".
    /// </summary>
    public GameObject BelowPrompt;
    [Header("")] 
    public Image Icon;
    /// <summary>
    /// Hover compares this text with "Custom", the text that LegendScript.AddCustomkey gives, to
    /// decide whether the icon can be changed.
    /// </summary>
    public TMP_InputField KeyText;
    public Image ButtonImage;
    CursorManager cursorManager;
    /// <summary>
    /// Start overwrites this with the parent object. Its GridLayoutGroup is turned off during a
    /// drag, and its bounds clamp the key's vertical movement.
    /// </summary>
    public GameObject Area;
    /// <summary>
    /// Screen-space rectangles built by GetWorldBounds and refreshed by CalculateBounds.
    /// </summary>
    private Rect thisBounds;
    private Rect areaBounds;
    /// <summary>
    /// Key position minus mouse position at the last CalculateBounds; Update adds it back to the
    /// mouse so the key keeps its grip point instead of jumping to the cursor.
    /// </summary>
    private Vector3 offset;
    private Vector3 mousePos;
    private RectTransform thisrect;
    public RectTransform areaRectTransform; // The RectTransform for your area
    public GameObject ChangeIconButton;
    GridLayoutGroup gridlayoutgroup;
    Canvas canvas;
    LegendScript legendscript;
    ExportModeManager exportMngr;

    public void Start()
    {
        canvas = GetComponent<Canvas>();
        // The LegendScript is looked up two levels up, so the key must sit under an area whose
        // parent carries it; any other nesting leaves legendscript null.
        legendscript = transform.parent.transform.parent.GetComponent<LegendScript>();
        cursorManager = FindFirstObjectByType<CursorManager>();
        Area = transform.parent.gameObject;
        areaRectTransform = Area.GetComponent<RectTransform>();
        thisrect = GetComponent<RectTransform>();
        CalculateBounds();
        // Marking the area as changed makes the first Update recompute the bounds once more.
        areaRectTransform.hasChanged = true;
        exportMngr = FindFirstObjectByType<ExportModeManager>();
        colblock = ButtonImage.gameObject.GetComponent<Button>().colors;
    }

    /// <summary>
    /// Icon colour saved in Drag, which Drop restores at full alpha, so Drop expects Drag to have
    /// run first.
    /// </summary>
    private Color IconCol;
    private bool isDragging; // Track if the object is currently being dragged

    
    public void Drag()
    {
        // The grid layout controls child positions, so it is switched off while the key is moved
        // by hand; Drop switches it back on.
        gridlayoutgroup = Area.GetComponent<GridLayoutGroup>();
        gridlayoutgroup.enabled = false;
        AbovePrompt.SetActive(false);
        BelowPrompt.SetActive(false);
        // Fades the key to 70% alpha and hides the button background by giving it the key's colour
        // with alpha 0.
        Color color = gameObject.GetComponent<Image>().color;
        color.a = 0.7f;
        gameObject.GetComponent<Image>().color = color;
        color.a = 0;
        ButtonImage.color = color;
        IconCol = Icon.color;
        IconCol.a = 0.7f;
        Icon.color = IconCol;
        // Lifts this key's canvas above the others so the dragged key draws on top; Drop sets it
        // back to 350.
        canvas.sortingOrder = 400;
        // Refreshes the offset from the mouse position stored in the last Update; the drag only
        // starts if that position lies inside this key's bounds.
        CalculateBounds();

        if (thisBounds.Contains(mousePos))
        {
            
            isDragging = true;
        }
        // The hover flag stays cleared for the whole drag, because HoverExit does not restore it
        // while isDragging is set.
        exportMngr.isHovering = false;
    }
    public void Drop()
    {
        gridlayoutgroup = Area.GetComponent<GridLayoutGroup>();
        gridlayoutgroup.enabled = true;
        Color color = gameObject.GetComponent<Image>().color;
        color.a = 1;
        gameObject.GetComponent<Image>().color = color;
        color = Color.white;
        ButtonImage.color = color;
        IconCol.a = 1;
        Icon.color = IconCol;
        canvas.sortingOrder = 350;
        isDragging = false;
        // The target starts equal to the current index, so a drop with no active prompt puts the
        // key back where it was.
        int index = legendscript.LegendList.IndexOf(gameObject);
        int newindex = legendscript.LegendList.IndexOf(gameObject);

        
        foreach (var item in legendscript.LegendList)
        {
            LegendKeyScript legend = item.GetComponent<LegendKeyScript>();

            if (legend != null)
            {

                // The first key in list order that has an active prompt decides the target. For an
                // above prompt: if this key comes from below, the target is that key's index; if
                // it comes from above, the target is one less, because removing this key shifts
                // the other up. Example: dragging A above C in [A,B,C,D] gives 2-1 = 1, so [B,C,D]
                // becomes [B,A,C,D].
                if (legend.AbovePrompt.activeSelf)
                {
                    newindex = legendscript.LegendList.IndexOf(item);
                    
                    // If the item is already above or at the same position as this item, stop checking
                    if (index >= newindex)
                    {
                        break;
                    }
                    
                    newindex -= 1;
                    break;
                }
                else if (legend.BelowPrompt.activeSelf)
                {
                    // For a below prompt the target is that key's index when this key comes from
                    // above, because the removal shift cancels the +1; otherwise it is one more.
                    // Example: dragging A below C in [A,B,C,D] gives 2, so [B,C,D] becomes
                    // [B,C,A,D].
                    newindex = legendscript.LegendList.IndexOf(item);
                    
                    if (index <= newindex)
                    {
                        break;
                    }

                    newindex += 1;
                    break;

                }

            
            }
            // Only reached for keys that have no active prompt; the break skips it for the
            // matching key.
            exportMngr.isHovering = true;

        }
        
        Debug.Log("index: " + newindex);



        // Every prompt is hidden before the reorder so none stays lit after the drop.
        foreach (var item in legendscript.LegendList)
        {
            LegendKeyScript legend = item.GetComponent<LegendKeyScript>();
            if (legend != null)
            {
                legend.AbovePrompt.SetActive(false);
                legend.BelowPrompt.SetActive(false);
            }
        }

        // newindex was computed for the list with this key already taken out, so it must be
        // removed before the insert.
        legendscript.LegendList.Remove(gameObject);

        // Apply the new order by inserting the LegendKeyScript GameObject at the newIndex
        legendscript.LegendList.Insert(newindex, gameObject);


        // Moves each list entry to its slot in the hierarchy, so the sibling order that the
        // re-enabled grid layout follows matches LegendList. This needs LegendParent's children to
        // be exactly the keys in LegendList.
        for (int i = 0; i < legendscript.LegendParent.childCount; i++)
        {
            Transform child = legendscript.LegendParent.GetChild(i);
            var gameobjchild = legendscript.LegendList[i];
            if (child.gameObject != gameobjchild)
            {
                gameobjchild.transform.SetSiblingIndex(i);
            }
        }
    }

    
    public void Hover()
    {
        // Only custom keys show the change-icon button.
        if (KeyText.text == "Custom")
        {
            ChangeIconButton.SetActive(true);
        }

        exportMngr.isHovering = false;

    }
    public void HoverExit()
    {
        if (ChangeIconButton.activeSelf)
        {
            ChangeIconButton.SetActive(false);
        }

        // During a drag the export manager's hover flag stays cleared until Drop's loop.
        if (!isDragging)
        {
            exportMngr.isHovering = true;
        }
    }
    bool wasOverAnyKey = false;

    ColorBlock colblock;
    public void Update()
    {
        // Stored every frame, even when not dragging, because Drag and CalculateBounds read it.
        mousePos = Input.mousePosition;
        if (isDragging)
        {
            
            // The key follows the mouse only vertically: x stays fixed and y is clamped between
            // the area's bottom and top edges.
            Vector3 pos = mousePos + offset;
            pos.x = gameObject.transform.position.x;
            pos.y = Mathf.Clamp(pos.y, areaBounds.yMin, areaBounds.yMax);

            gameObject.transform.position = pos;

           
            bool isOverAnyKey = false;

            for (int i = 0; i < legendscript.LegendList.Count; i++)
            {
                var key = legendscript.LegendList[i];

                // Every other key is tested against the dragged key's position, not the raw mouse,
                // to find the one it overlaps.
                if (key != gameObject)
                {
                    RectTransform keyRect = key.GetComponent<RectTransform>();
                    Rect keyBounds = GetWorldBounds(keyRect);

                    

                    if (keyBounds.Contains(pos))
                    {
                        LegendKeyScript legendKeyScript = key.GetComponent<LegendKeyScript>();

                        // Both branches split the key at its vertical midpoint. Screen y grows
                        // upward, so the lower half lights BelowPrompt. Example: yMin 100, height
                        // 20, pos.y 105 gives a gap of 5 < 10, so BelowPrompt.
                        if (i == legendscript.LegendList.Count - 1) 
                        {
                            float keyMiddleY = (keyBounds.yMin + keyBounds.yMax) / 2;
                            if (pos.y < keyMiddleY) // Mouse is below the middle point
                            {
                                legendKeyScript.AbovePrompt.SetActive(false);
                                legendKeyScript.BelowPrompt.SetActive(true);
                            }
                            else // Mouse is above the middle point
                            {
                                legendKeyScript.AbovePrompt.SetActive(true);
                                legendKeyScript.BelowPrompt.SetActive(false);
                            }
                            
                        }
                        else 
                        {
                            float keyGap = pos.y - keyBounds.yMin;
                            float halfint = keyBounds.size.y / 2;
                            if (keyGap < halfint)
                            {
                                legendKeyScript.AbovePrompt.SetActive(false);
                                legendKeyScript.BelowPrompt.SetActive(true);
                            }
                            else
                            {
                                legendKeyScript.AbovePrompt.SetActive(true);
                                legendKeyScript.BelowPrompt.SetActive(false);
                            }

                        }

                        isOverAnyKey = true;
                    }
                    else
                    {
                        // Keys that do not contain the position lose their prompts, so only
                        // overlapped keys keep one.
                        LegendKeyScript legendKeyScript = key.GetComponent<LegendKeyScript>();
                        if (legendKeyScript != null)
                        {
                            legendKeyScript.AbovePrompt.SetActive(false);
                            legendKeyScript.BelowPrompt.SetActive(false);
                        }
                    }
                }
            }
            
            // If no key is under the mouse, reset everything
            if (!isOverAnyKey)
            {
                foreach (var key in legendscript.LegendList)
                {
                    LegendKeyScript legendKeyScript = key.GetComponent<LegendKeyScript>();
                    if (legendKeyScript != null)
                    {
                        legendKeyScript.AbovePrompt.SetActive(false);
                        legendKeyScript.BelowPrompt.SetActive(false);
                    }
                }
            }

            wasOverAnyKey = isOverAnyKey; // Update tracking variable
        }

        // Moving the key sets thisrect.hasChanged, so during a drag this also recomputes the
        // offset from the new position on every frame the key moves. Clearing both flags stops
        // recomputation until the next change.
        if (areaRectTransform.hasChanged || thisrect.hasChanged)
        {
            CalculateBounds();
            areaRectTransform.hasChanged = false; // Reset flag
            thisrect.hasChanged = false; // Reset flag
        }

    }

    private void CalculateBounds()
    {
        thisBounds = GetWorldBounds(thisrect);
        areaBounds = GetWorldBounds(areaRectTransform);
        offset = gameObject.transform.position - mousePos;
    }

    // Converts a RectTransform into world space bounds as a Rect
    private Rect GetWorldBounds(RectTransform rectTransform)
    {
        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so indices 0 and 2
        // are opposite corners. With a null camera, WorldToScreenPoint takes the world x and y as
        // they are, which lines up with Input.mousePosition on a screen-space overlay canvas.
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);

        // Convert the world corners to screen space
        Vector2 bottomLeft = RectTransformUtility.WorldToScreenPoint(null, corners[0]); // Bottom-left corner
        Vector2 topRight = RectTransformUtility.WorldToScreenPoint(null, corners[2]);    // Top-right corner

        // Create the Rect from the screen space bounds
        return new Rect(bottomLeft.x, bottomLeft.y, topRight.x - bottomLeft.x, topRight.y - bottomLeft.y);
    }

    public void RemoveKey(GameObject key)
    {

        // Rebuilds the name under which LegendScript tracks this key. "Icon" maps to
        // "AddBranchCircle", and line sprites are combined with the icon colour through
        // GetKeyForLineStyle, matching how ConfigureLegend fills LineTypes.
        string keySprite = key.gameObject.GetComponent<LegendKeyScript>().Icon.sprite.name;
        Color keyColor = key.gameObject.GetComponent<LegendKeyScript>().Icon.color;

        if (keySprite == "Icon")
        { keySprite = "AddBranchCircle"; }


        if (keySprite == "DefaultLine" || keySprite == "DashedLine" || keySprite == "DottedLine" || keySprite == "DashDotLine")
        { 
            keySprite = legendscript.GetKeyForLineStyle(keySprite, keyColor);
        }


        Debug.Log("Style Name : " + keySprite);
        // Removing the name from every tracking list it appears in lets a later ConfigureLegend
        // add the key again if the item still exists.
        if (legendscript.Styles.Contains(keySprite)) 
        { 
            legendscript.Styles.Remove(keySprite); 
        }
        if (legendscript.LineTypes.Contains(keySprite)) 
        { 
            legendscript.LineTypes.Remove(keySprite); 
        }
        if (legendscript.Assets.Contains(keySprite))
        {
            legendscript.Assets.Remove(keySprite);
        }

                

        legendscript.LegendList.Remove(key);
        // The content box shrinks by the key's height while the key can still be read; Destroy
        // runs afterwards.
        legendscript.AdjustContentSizeBox(key);
        Destroy(key);
    }







}
