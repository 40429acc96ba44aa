/*
 * Shows and hides the shape properties panel of the ShapeEditorScript on the same object.
 * InitiateShapeStyles shows the panel with its style and line sections; ExitStyleEditor hides the
 * panel and clears CurrentShape.
 */
using UnityEngine;

public class StyleEditor : MonoBehaviour
{
    [Header("Content")]
    public GameObject Style_Content;
    public GameObject LineProperties_Content;

    public void InitiateShapeStyles()
    {
        GetComponent<ShapeEditorScript>().PropertiesEditor.SetActive(true);
        Style_Content.SetActive(true);
        LineProperties_Content.SetActive(true);
    }

    public void ExitStyleEditor()
    {
        ShapeEditorScript shapeEditor = GetComponent<ShapeEditorScript>();
        shapeEditor.PropertiesEditor.SetActive(false);
        shapeEditor.CurrentShape = null;
    }
}
