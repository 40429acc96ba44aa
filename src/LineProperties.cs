/*
 * Wires three text input fields so that any edit to the size, distance or material text calls one
 * shared update method through OnValueChanged.
 */
using UnityEngine;
using TMPro;
public class LineProperties : MonoBehaviour
{
    public TMP_InputField SizeInput;
    public TMP_InputField DistanceInput;

    public TMP_InputField MaterialInput;
    private Toolbar toolbar;
    private ReferenceScript Current;

    private void Start()
    {
        toolbar = FindFirstObjectByType<Toolbar>();

        // Listeners are added in Start, so all three fields must already be assigned in the
        // Inspector or this throws.
        SizeInput.onValueChanged.AddListener(delegate { OnValueChanged(SizeInput.text); });
        DistanceInput.onValueChanged.AddListener(delegate { OnValueChanged(DistanceInput.text); });
        MaterialInput.onValueChanged.AddListener(delegate { OnValueChanged(MaterialInput.text); });
    }
    void OnValueChanged(string value)

    {
        UpdateLineProperties();
    }

    public void UpdateLineProperties()
    {
    }
}
