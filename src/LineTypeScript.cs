/*
 * Drives a line-style picker offering default, dashed, dotted and dash-dot styles, and holds the
 * current choice in four flags that each branch sets so only one is true. GetLineType copies the
 * flags from a lineController into the picker, updates the preview sprite and hides the option
 * that is already active. SetLineType takes the clicked option, updates the flags and sprite,
 * turns off the toggle that owns the list, hides the chosen option and asks LinePropertiesManager
 * to apply the change. ChangeLineType writes the flags back to a lineController and swaps its
 * renderer's material.
 */
using UnityEngine;
using UnityEngine.UI;
public class LineTypeScript : MonoBehaviour
{
    public Image CurrentLineType;

    [Header("Type objs")]
    public GameObject DefaultType;
    public GameObject DashedType;
    public GameObject DottedType;
    public GameObject DashDottedType;

    [Header("Sprites")]

    public Sprite DefaultSprite;
    public Sprite DashedSprite;
    public Sprite DotteddSprite;
    public Sprite DashDotteddSprite;
    [Header("Line Type")]
    public bool isDefault;
    public bool isDashed;
    public bool isDotted;
    public bool isDashDot;
    [Header("")]

    public LinePropertiesManager Linepropertiesmanager;
    public ScrollRect scrollRect;

    [Header("Line Type Materials")]

    public Material DefaultLine;
    public Material DashedLine;
    public Material DottedLine;
    public Material DashDotLine;

    public void GetLineType(lineController lc)
    {
        if (lc.gameObject != null)
        {
            // The checks are independent, so if a controller had several flags set, the last
            // matching block decides the result, and dash-dot is checked last.
            if (lc.isDefault == true)
            {
                isDefault = true;
                isDashed = false;
                isDotted = false;
                isDashDot = false;

                CurrentLineType.sprite = DefaultSprite;
                // The option for the current style is hidden, so the list offers only the other
                // three.
                DefaultType.gameObject.SetActive(false);
                DashedType.gameObject.SetActive(true);
                DottedType.gameObject.SetActive(true);
                DashDottedType.gameObject.SetActive(true);
            }
            if (lc.isDashed == true)
            {
                isDefault = false;
                isDashed = true;
                isDotted = false;
                isDashDot = false;

                CurrentLineType.sprite = DashedSprite;
                DefaultType.gameObject.SetActive(true);
                DashedType.gameObject.SetActive(false);
                DottedType.gameObject.SetActive(true);
                DashDottedType.gameObject.SetActive(true);
            }
            if (lc.isDotted == true)
            {
                isDefault = false;
                isDashed = false;
                isDotted = true;
                isDashDot = false;

                CurrentLineType.sprite = DotteddSprite;
                DefaultType.gameObject.SetActive(true);
                DashedType.gameObject.SetActive(true);
                DottedType.gameObject.SetActive(false);
                DashDottedType.gameObject.SetActive(true);
            }
            if (lc.isDashDot == true)
            {
                isDefault = false;
                isDashed = false;
                isDotted = false;
                isDashDot = true;

                CurrentLineType.sprite = DashDotteddSprite;
                DefaultType.gameObject.SetActive(true);
                DashedType.gameObject.SetActive(true);
                DottedType.gameObject.SetActive(true);
                DashDottedType.gameObject.SetActive(false);
            }
        }
    }
    public void SetLineType(Image line)
    {
        // Matching is by exact GameObject name; any other name leaves the flags and sprite
        // unchanged, but the toggle is still turned off, the option hidden and the change applied.
        if (line.gameObject.name == "Default.Line")
        {
            isDefault = true;
            isDashed = false;
            isDotted = false;
            isDashDot = false;
            CurrentLineType.sprite = DefaultSprite;
        }
        if (line.gameObject.name == "Dashed.Line")
        {
            isDefault = false;
            isDashed = true;
            isDotted = false;
            isDashDot = false;
            CurrentLineType.sprite = DashedSprite;
        }
        if (line.gameObject.name == "Dotted.Line")
        {
            isDefault = false;
            isDashed = false;
            isDotted = true;
            isDashDot = false;
            CurrentLineType.sprite = DotteddSprite;
        }
        if (line.gameObject.name == "DashDot.Line")
        {
            isDefault = false;
            isDashed = false;
            isDotted = false;
            isDashDot = true;
            CurrentLineType.sprite = DashDotteddSprite;
        }
        // The CustomToggle is looked up on the scroll rect's parent, and its isOn is set to false
        // after a pick.
        CustomToggle toggle = scrollRect.transform.parent.gameObject.GetComponent<CustomToggle>();
        if (toggle != null)
        {
            toggle.isOn = false;
        }


        ShowLineTypesExcept(line.gameObject);
        Linepropertiesmanager.ChangeLineSegmentType();
    }
    void ShowLineTypesExcept(GameObject linetype)
    {
        if (scrollRect != null)
        {

            foreach (Transform t in scrollRect.content.transform)
            {
                // Every content child that shares the chosen name is hidden, and all others are
                // shown.
                if (t.gameObject.name != linetype.gameObject.name)
                {
                    t.gameObject.SetActive(true);
                }
                else
                {
                    t.gameObject.SetActive(false);
                }
            }

        }
    }
    public void ChangeLineType(lineController lc)
    {
        Material matToApply;
        // Flags are tested in priority order, so the first true one wins; with none set, the
        // method returns before touching the controller or its material.
        if (isDefault)
        {

            // Copying the template into a new Material keeps per-line emission changes off the
            // shared asset.
            matToApply = new Material(DefaultLine);
            lc.isDefault = true;
            lc.isDashed = false;
            lc.isDotted = false;
            lc.isDashDot = false;
        }
        else if (isDashed)
        {
            matToApply = new Material(DashedLine);
            lc.isDefault = false;
            lc.isDashed = true;
            lc.isDotted = false;
            lc.isDashDot = false;
        }
        else if (isDotted)
        {
            matToApply = new Material(DottedLine);

            lc.isDefault = false;
            lc.isDashed = false;
            lc.isDotted = true;
            lc.isDashDot = false;
        }
        else if (isDashDot)
        {
            matToApply = new Material(DashDotLine);
            lc.isDefault = false;
            lc.isDashed = false;
            lc.isDotted = false;
            lc.isDashDot = true;
        }
        else
        {
            return;

        }
        // Emission takes the renderer's start color, and enabling the _EMISSION keyword turns on
        // the shader variant that uses it.
        matToApply.SetColor("_EmissionColor", lc.ThisLineRenderer.startColor);
        matToApply.EnableKeyword("_EMISSION");
        // The old material is destroyed before assignment because material instances created at
        // runtime are not freed when their last reference is dropped.
        Destroy(lc.ThisLineRenderer.material);
        lc.ThisLineRenderer.material = matToApply;
        lc.RebuildOverlays();
    }
}
