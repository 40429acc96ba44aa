/*
 * Keeps a defect label's input field and its background fill sized to the typed text plus padding,
 * and reports the fill and text colours as "#RRGGBB" strings. Start subscribes to text changes so
 * that every edit resizes both.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DefectScript : MonoBehaviour
{
    [Header("Label")]
    public GameObject Textbox; // the label's input field
    public GameObject TextBoxFill; // the label's background
    public float Padding = 6f;

    [Header("Pipe")]
    public LineRenderer Drainline;

    public void Start()
    {
        Textbox.GetComponent<TMP_InputField>().onValueChanged.AddListener(text => UpdateSize());
        UpdateSize();
    }

    public void UpdateSize()
    {
        Vector2 textSize = Textbox.GetComponent<TMP_InputField>().textComponent.GetPreferredValues();
        // Padding is added once per axis: text measuring 40×12 with Padding 6 gives a 46×18 box.
        Vector2 size = new Vector2(textSize.x + Padding, textSize.y + Padding);
        Textbox.GetComponent<RectTransform>().sizeDelta = size;
        TextBoxFill.GetComponent<RectTransform>().sizeDelta = size;
    }

    public string GetBoxColourAsHex()
    {
        return "#" + ColorUtility.ToHtmlStringRGB(TextBoxFill.GetComponent<Image>().color);
    }

    public string GetTextColorAsHex()
    {
        return "#" + ColorUtility.ToHtmlStringRGB(Textbox.GetComponent<TMP_InputField>().textComponent.color);
    }
}
