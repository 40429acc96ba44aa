/*
 * Switches a two-tab toolbar between the drain and environment tool panels. Each button method
 * shows one panel, hides the other, and swaps outline offsets and button interactability so the
 * selected tab looks pressed in and cannot be clicked again.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectModeScript : MonoBehaviour
{

    [Header("Tabs")]
    public GameObject DrainTools;
    public GameObject Environmenttools;
    [Header("Outlines")]
    public Outline DrainToolOutline;
    public Outline EnvironmentOutline;
    public GameObject CreateDrawingMenu;
    public MenuManager MenuManager;

    /// <summary>
    /// The raised look offsets the outline 0.8 right and 0.8 down; the sunk look keeps only the 0.8
    /// horizontal shift.
    /// </summary>
    Vector2 enabledEffect = new Vector2(0.8f, -0.8f);
    Vector2 disabledEffect = new Vector2(0.8f, 0);

    void Start()
    {
        // This replaces any MenuManager assigned in the inspector with the first one found in the
        // scene.
        MenuManager = FindFirstObjectByType<MenuManager>(); //find the menu manager 
        DrainToolOutline.enabled = true;
        EnvironmentOutline.enabled = true;
    }

    //button functionality
    public void DrainTool()
    {
        DrainTools.SetActive(true);
        Environmenttools.SetActive(false);

        DrainToolOutline.effectDistance = disabledEffect; // effect to make box look like it is sunk in
        EnvironmentOutline.effectDistance = enabledEffect;

        // Each Outline must sit on the same object as its tab's Button; disabling the selected tab
        // stops it being re-clicked.
        DrainToolOutline.gameObject.GetComponent<Button>().interactable = false;
        EnvironmentOutline.gameObject.GetComponent<Button>().interactable = true;
    }

    public void EnvironmentTool()
    {
        DrainTools.SetActive(false);
        Environmenttools.SetActive(true);

        DrainToolOutline.effectDistance = enabledEffect;
        EnvironmentOutline.effectDistance = disabledEffect;

        DrainToolOutline.gameObject.GetComponent<Button>().interactable = true;
        EnvironmentOutline.gameObject.GetComponent<Button>().interactable = false;
    }
}
