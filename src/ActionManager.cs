using System.Collections.Generic;
using UnityEngine;

// Keeps the history of edits made to the drawing; each one marks the drawing changed.
public class ActionManager : MonoBehaviour
{
    public class DrawingAction
    {
        public string Kind; // "Add", "Edit" or "Text"
        public GameObject Target;
        public string Text;
        public Vector3 Position; // target's local position when recorded
        public Vector2 Size; // target's size when recorded
    }

    public List<DrawingAction> Actions = new List<DrawingAction>();

    public void AddAction(GameObject target, string text)
    {
        Record("Add", target, text);
    }

    public void EditAction(GameObject target)
    {
        Record("Edit", target, null);
    }

    public void InputTextAction(string text, GameObject target)
    {
        Record("Text", target, text);
    }

    private void Record(string kind, GameObject target, string text)
    {
        RectTransform rect = target.transform as RectTransform;
        Actions.Add(new DrawingAction
        {
            Kind = kind,
            Target = target,
            Text = text,
            Position = target.transform.localPosition,
            Size = rect != null ? rect.sizeDelta : Vector2.zero
        });

        SaveManager saveManager = FindFirstObjectByType<SaveManager>();
        if (saveManager != null)
        {
            saveManager.hasUnsavedChanges = true;
        }
    }
}
