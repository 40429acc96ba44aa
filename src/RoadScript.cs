using UnityEngine;

// A placed road piece (tagged "Road"); its enclosure can be shown or hidden
public class RoadScript : MonoBehaviour
{
    public string code;
    public GameObject enclosureParent;

    public void ToggleEnclosure()
    {
        enclosureParent.SetActive(!enclosureParent.activeSelf);
        FindFirstObjectByType<SaveManager>().hasUnsavedChanges = true;
    }
}
