/*
 * When its Button is clicked, asks the scene's MenuManager to open the drawing at filePath, passed
 * as a one-element array.
 */
using UnityEngine;
using UnityEngine.UI;

public class RDFieldBttn : MonoBehaviour
{
    public string filePath;

    private void Start()
    {
        GetComponent<Button>().onClick.AddListener(OpenDrawing);
    }

    public void OpenDrawing()
    {
        FindFirstObjectByType<MenuManager>().LoadRecentDrawing(new[] { filePath });
    }
}
