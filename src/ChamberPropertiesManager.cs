/*
 * Shows a properties panel beside a chamber and applies style and colour choices to that chamber.
 * InitChamberProperties places the panel at the chamber's screen position plus PanelOffset and
 * highlights the chamber's current type. SetChamberStyle and ChangeChamberColour change the
 * chamber and mark the drawing as having unsaved changes. While the picker is open, Update copies
 * its selected colour to the chamber every frame. CloseChamberProperties ends that mode and clears
 * highlights.
 */
using UnityEngine;

public class ChamberPropertiesManager : MonoBehaviour
{
    [Header("Chamber Properties")]
    public GameObject ChamberPropertiesUI;
    public GameObject CurrentChamber;
    public ColorSelector colorSelector;
    public Vector3 PanelOffset = new Vector3(150f, 0f, 0f); // from the chamber, on screen

    private ChamberStyleManager styleManager;
    private SaveManager saveManager;
    private bool colourMode;
    private GameObject colourChamber; // the chamber the picker was opened for

    public void Awake()
    {
        GetAllComponents();
    }

    public void Start()
    {
        ChamberPropertiesUI.SetActive(false);
    }

    public void GetAllComponents()
    {
        styleManager = FindFirstObjectByType<ChamberStyleManager>();
        saveManager = FindFirstObjectByType<SaveManager>();
    }

    public void InitChamberProperties(GameObject chamber)
    {
        CurrentChamber = chamber;
        // The z of WorldToScreenPoint is the depth from the camera, so it is zeroed and only the
        // on-screen x and y place the panel.
        Vector3 screenPosition = Camera.main.WorldToScreenPoint(chamber.transform.position);
        screenPosition.z = 0f;
        ChamberPropertiesUI.transform.position = screenPosition + PanelOffset;
        ChamberPropertiesUI.SetActive(true);
        styleManager.HighlightStyle(chamber.GetComponent<ChamberProperties>().GetChamberType());
    }

    public void CloseChamberProperties()
    {
        if (colourMode)
        {
            colorSelector.gameObject.SetActive(false);
            colourMode = false;
        }
        ChamberPropertiesUI.SetActive(false);
        styleManager.UnHighlightAll();
    }

    // A style button of the panel, with the chamber type it stands for ("FMH.Circle", "Gully", ...).
    public void SetChamberStyle(string type)
    {
        CurrentChamber.GetComponent<ChamberProperties>().SetStyle(type);
        styleManager.HighlightStyle(type);
        saveManager.hasUnsavedChanges = true;
    }

    // The colour button of the panel: the chamber follows the picker while it is open.
    public void ChangeChamberColour()
    {
        colorSelector.OpenColorPicker(ChamberPropertiesUI.transform.position, CurrentChamber.GetComponent<ChamberProperties>().GetChamberColor(), false);
        // Kept apart from CurrentChamber, so colours keep going to the chamber the picker was
        // opened for even if another chamber's panel is opened meanwhile.
        colourChamber = CurrentChamber;
        colourMode = true;
        // The drawing counts as changed as soon as the picker opens, even if no new colour is
        // chosen.
        saveManager.hasUnsavedChanges = true;
    }

    public void Update()
    {
        // If the picker is hidden some other way, colourMode stays true but the chamber stops
        // following it.
        if (colourMode && colorSelector.gameObject.activeSelf && colourChamber != null)
        {
            colourChamber.GetComponent<ChamberProperties>().SetChamberColor(colorSelector.selectedCol);
        }
    }
}
