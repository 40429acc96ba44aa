/*
 * A slider that writes its value into a label after each set, so the text matches the clamped
 * value; with Format "0.0", 0.42 shows "0.4".
 */
using TMPro;
using UnityEngine.UI;

public class CustomSlider : Slider
{
    public TextMeshProUGUI ValueText;
    public string Format = "0.0";

    public void SetValueAndUpdateText(float newValue, bool notify = true)
    {
        if (notify)
        {
            value = newValue;
        }
        else
        {
            SetValueWithoutNotify(newValue);
        }
        ValueText.text = value.ToString(Format);
    }
}
