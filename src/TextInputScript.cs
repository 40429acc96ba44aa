/*
 * Ties a TextMeshPro input field to its parent dimension. Each change to the text stores it in
 * textvalue and resizes this object to fit. Select and Deselect switch a border, the parent
 * DimensionScript's selection and the plot tool's interaction override together. Start has to run
 * before Select or Deselect, because they use the references it looks up.
 */
using TMPro;
using UnityEngine;

public class TextInputScript : MonoBehaviour
{
    public TMP_InputField inputField;
    public string textvalue;
    public GameObject border;
    public MoveObject moveobj;

    DrainageTool draintool;
    TextEditorScript texteditor;
    DimensionScript dimensionScript;

    PlotTool plotTool;
    void Start()
    {
        // Every change to the field's value goes through OnInputFieldValueChanged, which keeps
        // textvalue and this object's size matched to the field.
        inputField.onValueChanged.AddListener(OnInputFieldValueChanged);
        texteditor = FindFirstObjectByType<TextEditorScript>();
        draintool = FindFirstObjectByType<DrainageTool>();
        plotTool = FindFirstObjectByType<PlotTool>();
        dimensionScript = transform.parent.GetComponent<DimensionScript>();
        border.SetActive(false);
    }

    public void Select()
    {
        // PlotInteractOverride is set while the text is selected and cleared by Deselect, so the
        // two calls work as a pair.
        plotTool.PlotInteractOverride = true;
        border.SetActive(true);
        dimensionScript.Select();

    }

    public void Deselect()
    {
        plotTool.PlotInteractOverride = false;
        border.SetActive(false);
        dimensionScript.Deselect();

    }

    public void UpdateSize()
    {
        // An empty field keeps its last size.
        if (inputField.text != string.Empty)
        {
            //  Preferred size of the input field

            Vector2 preferredSize = inputField.textComponent.GetPreferredValues();

            float textPadding = inputField.textComponent.fontSize;
            // Padding scales with font size. At size 42 each side margin is 7 and the height gains
            // 6 over the preferred height; the width is the preferred width alone.
            inputField.textComponent.margin = new Vector4(textPadding / 6f, 0f, textPadding / 6f, 0f);

            float Textwidth = preferredSize.x;
            float Textheight = preferredSize.y + textPadding / 7f;
            this.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(Textwidth, Textheight);


            RectTransform textTransform;
                textTransform = inputField.textComponent.gameObject.GetComponent<RectTransform>();
            // The text component and every child of the viewport have their offsets zeroed, so
            // their edges sit on their anchors.
            textTransform.offsetMin = new Vector2(0, 0);
            textTransform.offsetMax = new Vector2(0, 0);

            foreach (Transform element in inputField.textViewport.gameObject.transform)
            {
                textTransform = element.gameObject.GetComponent<RectTransform>();
                textTransform.offsetMin = new Vector2(0, 0);
                textTransform.offsetMax = new Vector2(0, 0);

            }

        }

    }

    public void SendToTextEditor()
    {
        // Does nothing when Start found no TextEditorScript.
        if(texteditor != null)
        texteditor.SendInputField(inputField);
    }
    void OnInputFieldValueChanged(string value)
    {
        textvalue = value;
        UpdateSize();
    }

    public void SetText(string text)
    {
        inputField.text = text;
    }


}
