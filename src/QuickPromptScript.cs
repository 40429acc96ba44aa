using UnityEngine;

public class QuickPromptScript : MonoBehaviour
{
    [Header("Prompts")]
    public GameObject ChamberPrompt; // branch / continue actions beside a chamber
    public GameObject ChamberPropertiesPrompt; // the properties action of the chamber prompt
    public GameObject LinePrompt; // the properties action beside a pipe

    [Header("")]
    public float Offset = 40f; // distance from the object on screen at the start zoom
    private const float StartZoom = 300f;

    public void HideAllPrompts()
    {
        ChamberPrompt.SetActive(false);
        LinePrompt.SetActive(false);
    }

    public void InitChamberPrompts(Vector3 position, float zoom, bool showChamberPropertiesPrompt)
    {
        Vector3 screenPosition = Camera.main.WorldToScreenPoint(position);
        screenPosition.z = 0f;
        ChamberPrompt.transform.position = screenPosition + new Vector3(ScaledOffset(zoom), 0f, 0f);
        ChamberPropertiesPrompt.SetActive(showChamberPropertiesPrompt);
        ChamberPrompt.SetActive(true);
    }

    public void InitLinePrompt(float zoom)
    {
        Vector3 screenPosition = Input.mousePosition;
        screenPosition.z = 0f;
        LinePrompt.transform.position = screenPosition + new Vector3(0f, ScaledOffset(zoom), 0f);
        LinePrompt.SetActive(true);
    }

    // Objects look bigger when zoomed in (smaller zoom value), so the prompt moves further out.
    private float ScaledOffset(float zoom)
    {
        return Offset * StartZoom / Mathf.Max(zoom, 1f);
    }
}
