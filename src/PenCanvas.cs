using System;
using System.Collections.Generic;
using UnityEngine;

// The empty drawing area behind the drawn objects: tells the tools when the pointer is over it
// and reports left clicks on it.
public class PenCanvas : MonoBehaviour
{
    public bool ishovering;
    public event Action OnPenCanvasLeftClickEvent;

    private HelperTextScript helperText;

    void Start()
    {
        helperText = FindFirstObjectByType<HelperTextScript>();
    }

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

    // Pointer exit (event trigger of the canvas).
    public void HoverExit()
    {
        ishovering = false;
        helperText.ClearHelpTexts();
    }

    // Help shown while the pointer rests on the empty canvas, unless a tool holds the help texts.
    public void SetHelpTexts()
    {
        if (helperText.active)
        {
            helperText.AddHelpText(new KeyValuePair<Sprite, string>(helperText.LeftMouseButton, "[Hold] Pan"));
        }
    }
}
