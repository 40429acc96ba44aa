using UnityEngine;
using UnityEngine.UI;

// A row of the recent drawings list (RecentDrawingScript sets its path); clicking it opens its drawing.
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
