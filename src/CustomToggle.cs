/*
 * Holds an open or closed state and turns an arrow to OpenAngle or ClosedAngle to match. Setting
 * isOn, as OnClick does, rotates the arrow at once.
 */
using UnityEngine;

public class CustomToggle : MonoBehaviour
{
    [SerializeField] private bool on;
    public RectTransform Arrow;
    public float OpenAngle = 180f;
    public float ClosedAngle = 0f;

    public bool isOn
    {
        get { return on; }
        set
        {
            on = value;
            UpdateArrowRotation();
        }
    }

    // Click handler.
    public void OnClick()
    {
        isOn = !isOn;
    }

    // Sets the state only: the arrow is left for UpdateArrowRotation.
    public void SetIsOnWithoutNotify(bool value)
    {
        on = value;
    }

    public void UpdateArrowRotation()
    {
        // Rotation is about Z only; with the defaults, on turns the arrow 180° from off.
        Arrow.localRotation = Quaternion.Euler(0f, 0f, on ? OpenAngle : ClosedAngle);
    }
}
