/*
 * Each public action only marks the drawing as changed through MarkChanged; the target and text
 * arguments are not read here.
 */
using UnityEngine;

public class ActionManager : MonoBehaviour
{
    public void AddAction(GameObject target, string text)
    {
        MarkChanged();
    }

    public void EditAction(GameObject target)
    {
        MarkChanged();
    }

    public void InputTextAction(string text, GameObject target)
    {
        MarkChanged();
    }

    private void MarkChanged()
    {
        SaveManager saveManager = FindFirstObjectByType<SaveManager>();
        // With no SaveManager in the scene, the change is not recorded.
        if (saveManager != null)
        {
            saveManager.hasUnsavedChanges = true;
        }
    }
}
