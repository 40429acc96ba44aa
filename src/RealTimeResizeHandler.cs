using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lays out the drainage tools and the centred HUD items to fit the screen width, rerunning only
/// when the pixel size changes.
/// </summary>
public class RealTimeResizeHandler : MonoBehaviour
{
    private int lastWidth;
    private int lastHeight;
    private float lastAspectRatio;

    [Header("UI")]
    public RectTransform licenseframe;
    public RectTransform contextTitle;

    [Header("DrainToolSection")]
    public RectTransform drainToolsBox; //The rect of the drain tools box HUD section.
    public GameObject autoLineTools;
    public GameObject quickDrainTools;
    public GameObject quickDrainToolsDropDown;

    [Header("")]
    public ExportModeManager exportMngr;

    private RectTransform autoLineRect;
    private RectTransform quickDrainRect;
    private RectTransform quickDrainDropdownRect;

    // Start is called before the first frame update
    void Start()
    {
        lastWidth = Screen.width;
        lastHeight = Screen.height;
        lastAspectRatio = (float)Screen.width / Screen.height;

        // The three tool objects must be assigned before Start, as their rects are cached once
        // here.
        autoLineRect = autoLineTools.GetComponent<RectTransform>();
        quickDrainRect = quickDrainTools.GetComponent<RectTransform>();
        quickDrainDropdownRect = quickDrainToolsDropDown.GetComponent<RectTransform>();

        resizeDrainageTools();
        configureExportMenu();
    }

    // Update is called once per frame
    void Update()
    {
        if (Screen.width != lastWidth || Screen.height != lastHeight)
        {
            lastWidth = Screen.width;
            lastHeight = Screen.height;
            OnWindowResize();

            float currentAspectRatio = (float)Screen.width / Screen.height;
            if (!Mathf.Approximately(currentAspectRatio, lastAspectRatio))
            {
                lastAspectRatio = currentAspectRatio;
                OnAspectRatioChange();
            }
        }
    }

    void OnWindowResize()
    {
        resizeDrainageTools();
        configureExportMenu();
    }

    void OnAspectRatioChange()
    {
        resizeDrainageTools();
        configureExportMenu();
    }

    /// <summary>
    /// Rework the drainage tools section (Auto line, Quick drain, Quick drain dropdown (when quick drain is too big)).
    /// Resize the section depending on what elements are present (which changes the size of the section) but also hides
    /// elements if there isn't room for them.
    /// </summary>
    void resizeDrainageTools()
    {
        float screenWidth = Screen.width;

        float autoLineWidth = autoLineRect.rect.width;
        float quickDrainWidth = quickDrainRect.rect.width;
        float quickDrainDropdownWidth = quickDrainDropdownRect.rect.width;

        float otherHUDwidth = 350; //Minimum space taken taken by each section of the HUD.

        float DrainingToolBoxWidth = autoLineWidth + quickDrainWidth + otherHUDwidth;

        if (screenWidth >= DrainingToolBoxWidth)
        {
            // Room for everything
            drainToolsBox.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, DrainingToolBoxWidth - otherHUDwidth);
            quickDrainTools.SetActive(true);
            quickDrainToolsDropDown.SetActive(false);

            // Places the x at screen centre in world space, then zeroes local y and z while
            // keeping that x; the order matters.
            licenseframe.transform.position = new Vector3(screenWidth / 2, 0, 0);
            licenseframe.transform.localPosition = new Vector3(licenseframe.transform.localPosition.x, 0, 0);
            contextTitle.transform.position = new Vector3(screenWidth / 2, 0, 0);
            contextTitle.transform.localPosition = new Vector3(contextTitle.transform.localPosition.x, 0, 0);
        }
        else
        {
            // Does not fit, use dropdown for QuickDrain
            drainToolsBox.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, screenWidth);
            // Otherwise the box spans the whole screen and quick drain collapses into its
            // dropdown.
            quickDrainTools.SetActive(false);
            quickDrainToolsDropDown.SetActive(true);
            quickDrainWidth = quickDrainDropdownWidth;

            licenseframe.transform.localPosition = new Vector3(0, 0, 0);
            contextTitle.transform.localPosition = new Vector3(0, 0, 0);
        }

        // RectTransform anchoredPosition.x is start so it is not its middle
        float xOffset = 0;
        // anchoredPosition.x is the left edge, so auto line starts at 0 and quick drain starts at
        // auto line's width.
        autoLineRect.anchoredPosition = new Vector2(xOffset, autoLineRect.anchoredPosition.y);
        xOffset += autoLineWidth;

        // Relies on the branch above having set which quick drain variant is active.
        RectTransform activeQuickDrain = quickDrainTools.activeSelf ? quickDrainRect : quickDrainDropdownRect;

        activeQuickDrain.anchoredPosition = new Vector2(xOffset, activeQuickDrain.anchoredPosition.y);

        // Auto line is always shown, whichever branch ran.
        autoLineRect.gameObject.SetActive(true);
    }

    private void configureExportMenu()
    {
        // The export window is reconfigured only when the manager is assigned and its own object
        // is active.
        if (exportMngr != null && exportMngr.gameObject.activeSelf == true)
        {
            exportMngr.ConfigureExportWindow();
        }
    }
}
