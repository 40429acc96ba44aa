using UnityEngine;

/// <summary>
/// Starts a new drawing when Enter is pressed, once for each time the component is enabled.
/// </summary>
public class NewDrawingManager : MonoBehaviour
{
    private bool isListening;
    MenuManager menuManager;


    // Start is called before the first frame update
    void Start()
    {
        // setup some references! 

        menuManager = FindFirstObjectByType<MenuManager>();
    }

    private void OnEnable()
    {
        isListening = true;
    }

    // Update is called once per frame
    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Return) && isListening)
        {
            CreateDrawing();
        }
    }

    void CreateDrawing()
    {
        // Cleared before the call, so further Enter presses do nothing until OnEnable runs again.
        isListening = false;

        if(menuManager != null)
        {
            menuManager.CreateDrawing();
        }
        else
        {
            Debug.LogWarning("Unable to find Script!");
        }
    }
}
