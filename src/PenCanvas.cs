using System;
using System.Collections.Generic;
using UnityEngine;

public class PenCanvas : MonoBehaviour
{
    public bool ishovering;
    public event Action OnPenCanvasLeftClickEvent;

    void Update()
    {
        if (ishovering && Input.GetMouseButtonDown(0))
        {
            OnPenCanvasLeftClickEvent?.Invoke();
        }
    }

    // Pointer enter (event trigger of the canvas).
    public void Hover()
    {
        ishovering = true;
        SetHelpTexts();
    }

    // Pointer exit (event trigger of the canvas): the canvas's help goes.
    public void HoverExit()
    {
        ishovering = false;
        if (FindFirstObjectByType<SelectionManager>().is_selecttool)
        {
            FindFirstObjectByType<HelperTextScript>().ClearHelpTexts();
        }
    }

    // Help shown while the pointer rests on the empty canvas with the select tool, unless a tool holds the help texts.
    public void SetHelpTexts()
    {
        HelperTextScript helperText = FindFirstObjectByType<HelperTextScript>();
        if (helperText.active && FindFirstObjectByType<SelectionManager>().is_selecttool)
        {
            helperText.AddHelpText(new KeyValuePair<Sprite, string>(helperText.LeftMouseButton, "[Hold] Pan"));
        }
    }
}
