/*
 * Each frame, on a Tab press, moves focus among the listed input fields whose own GameObject is
 * active, forward or backward with Shift, wrapping at both ends. Nothing happens if the selected
 * object is not one of those fields.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class InputTabNavigation : MonoBehaviour
{
    public TMP_InputField[] inputFields;

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            bool shiftHeld = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            GameObject current = EventSystem.current.currentSelectedGameObject;
            if (current == null) return;

            // Filter out inactive fields
            List<TMP_InputField> activeFields = new List<TMP_InputField>();
            foreach (var field in inputFields)
            {
                if (field != null && field.gameObject.activeSelf)
                    activeFields.Add(field);
            }

            int index = activeFields.FindIndex(f => f.gameObject == current);
            if (index == -1) return;

            // Adding the count before the modulo keeps the result non-negative, e.g. with 3 active
            // fields Shift+Tab from index 0 gives (0 - 1 + 3) % 3 = 2, the last field.
            int nextIndex = shiftHeld ? (index - 1 + activeFields.Count) % activeFields.Count
                                      : (index + 1) % activeFields.Count;

            TMP_InputField nextField = activeFields[nextIndex];
            nextField.ActivateInputField();
            nextField.Select();
            EventSystem.current.SetSelectedGameObject(nextField.gameObject);
        }
    }
}
