using UnityEngine;
using UnityEngine.UI;

public class DimensionScript : MonoBehaviour
{
    public GameObject B1;
    public GameObject B2;
    public GameObject Line;
    public GameObject Text;
    public GameObject Area;

    // While the label is selected the area it can be moved in is shown
    public void Select()
    {
        Area.GetComponent<Image>().enabled = true;
    }

    public void Deselect()
    {
        Area.GetComponent<Image>().enabled = false;
    }
}
