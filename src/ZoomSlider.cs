using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Keeps the slider and the pan zoom in step and shows the zoom as a percentage.
/// </summary>
public class ZoomSlider : MonoBehaviour
{
    public Slider Zoomslider; // Reference to the Slider component
    private PanScript panScript; // Reference to the PanScript component
    private Toolbar toolbar; // Reference to the Toolbar component
    public bool isHovering = false; // Indicates if the cursor is hovering over the slider
    public TextMeshProUGUI PercentageText; // Reference to the TextMeshProUGUI component 

    void Start()
    {
        toolbar = FindFirstObjectByType<Toolbar>();
        // Disabled at start, so Update only runs once another script enables this component.
        this.enabled = false; 

    }

    public void Hover()
    {
        isHovering = true; // Set to true when the pointer enters the object
    }

    // Called when the pointer exits the object
    public void Exit()
    {
        isHovering = false; // Set to false when the pointer exits the object
    }

    // Called when the pointer enters the exit menu button option
    public void CallExitMenu()
    {
        toolbar.ExitMenu(false);
    }

    // Update is called once per frame
    public void Update()
    {
        if(panScript == null)
        {
            panScript = FindFirstObjectByType<PanScript>();
        }

        // While hovered, the slider drives the zoom. Otherwise the slider follows the zoom, so the
        // two never write to each other in the same frame.
        if (isHovering == true)
        {
            this.panScript.CurrentZoom = Zoomslider.value;
        }
        else
        {
            this.Zoomslider.value = this.panScript.CurrentZoom;
        }
        float zoomPercentage = ((Zoomslider.value - Zoomslider.minValue) / (Zoomslider.maxValue - Zoomslider.minValue)) * 100f;

        // Inverse scaling: the further away, the higher the value, but the visual zoom appears inversely proportional
        // Map the zoom range (0 to 100) inversely into a range of 100% down to 0%
        float inverseVisualZoom = Mathf.Lerp(100f, 0f, zoomPercentage / 100f); // Inversely scales from 0% to 100%

        // For example, with a range of 1 to 5 and a value of 2, the position is 25% and the text
        // shows "75%".
        PercentageText.text = inverseVisualZoom.ToString("F0") + "%";
    }
}
