/*
 * Drives one progress panel with a message, a bar and a progress text. Awake stores the component
 * as Instance and hides the panel. The static Safe methods go through Instance and do nothing
 * while none has been set, so callers need no reference of their own.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProgressPrompt : MonoBehaviour
{
    public static ProgressPrompt Instance { get; private set; }

    [Header("UI")]
    public GameObject Panel;
    public TextMeshProUGUI MessageText;
    public TextMeshProUGUI ProgressText;
    public Slider ProgressBar;

    void Awake()
    {
        // Each Awake overwrites Instance, so the last one to wake is the one used.
        Instance = this;
        Panel.SetActive(false);
    }

    public void Show(string message, float progress, string progressText)
    {
        Panel.SetActive(true);
        MessageText.text = message;
        // Showing also sets the bar and text, so the panel never opens with stale progress.
        UpdateProgress(progress, progressText);
    }

    public void UpdateProgress(float progress, string progressText)
    {
        ProgressBar.value = progress;
        ProgressText.text = progressText;
    }

    public void Hide()
    {
        Panel.SetActive(false);
    }

    public static void SafeShow(string message, float progress, string progressText)
    {
        // No instance means the call does nothing rather than throwing.
        if (Instance != null)
        {
            Instance.Show(message, progress, progressText);
        }
    }

    public static void SafeUpdate(float progress, string progressText)
    {
        if (Instance != null)
        {
            Instance.UpdateProgress(progress, progressText);
        }
    }

    public static void SafeHide()
    {
        if (Instance != null)
        {
            Instance.Hide();
        }
    }
}
