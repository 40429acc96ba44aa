using System;
using UnityEngine;

public class SaveCheckScript : MonoBehaviour
{
    [Header("")]
    public GameObject SavePrompt; // "Save changes?" panel with Save, Don't Save and Cancel buttons

    private Action<bool?> onChoice;

    // Asks whether to save unsaved changes, then calls back with true (save), false (discard) or null (cancel).
    public void SetSaveChecker(Action<bool?> callback)
    {
        SaveManager saveManager = FindFirstObjectByType<SaveManager>();
        if (!saveManager.hasUnsavedChanges || saveManager.IsDrawingEmpty())
        {
            callback(false);
            return;
        }

        onChoice = callback;
        SavePrompt.SetActive(true);
        Debug.Log("Save changes? (press SaveCheckScript.Save / SaveCheckScript.DontSave / SaveCheckScript.Cancel)");
    }

    public void Save()
    {
        Choose(true);
    }

    public void DontSave()
    {
        Choose(false);
    }

    public void Cancel()
    {
        Choose(null);
    }

    private void Choose(bool? choice)
    {
        SavePrompt.SetActive(false);
        Action<bool?> callback = onChoice;
        onChoice = null;
        callback?.Invoke(choice);
    }
}
