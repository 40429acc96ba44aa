/*
 * Edits one colour through a preview swatch, a hex field and an opacity slider. OpenColorPicker
 * shows the panel and loads the starting colour into all three. After that, the hex and slider
 * handlers change only their own part and refresh just the preview, so typing isn't overwritten
 * mid-edit.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ColorSelector : MonoBehaviour
{
    [Header("Colour")]
    public Color selectedCol = Color.white;

    [Header("UI")]
    public Image Preview;
    public TMP_InputField HexInput;
    public Slider OpacitySlider;

    public void OpenColorPicker(Vector3 position, Color startColour, bool keepPosition)
    {
        gameObject.SetActive(true);
        if (!keepPosition)
        {
            transform.position = position;
        }
        SetColor(startColour, true);
    }

    public void SetColor(Color colour, bool updateFields)
    {
        selectedCol = colour;
        Preview.color = colour;
        if (updateFields)
        {
            HexInput.SetTextWithoutNotify(ColorUtility.ToHtmlStringRGB(colour));
            OpacitySlider.SetValueWithoutNotify(colour.a);
        }
    }

    // The hex field: RRGGBB, with or without '#'.
    public void OnHexInput(string hex)
    {
        // Stripping any leading '#' and adding one back lets "FF0000" and "#FF0000" parse alike;
        // unparseable text leaves the colour unchanged.
        if (ColorUtility.TryParseHtmlString("#" + hex.TrimStart('#'), out Color colour))
        {
            colour.a = selectedCol.a;
            SetColor(colour, false);
        }
    }

    // The opacity slider: 0 to 1.
    public void OnOpacityChanged(float opacity)
    {
        Color colour = selectedCol;
        colour.a = opacity;
        SetColor(colour, false);
    }
}
