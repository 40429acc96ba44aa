using UnityEngine;

// A row of the recent drawings list; clicking it opens its drawing.
public class RDFieldBttn : MonoBehaviour
{
    public string filePath;

    public void OpenDrawing()
    {
        FindFirstObjectByType<MenuManager>().LoadRecentDrawing(new[] { filePath });
    }
}
