/*
 * Lets the user resize a UI rectangle by dragging: each drag event adds the pointer movement since
 * the previous event to the RectTransform's sizeDelta, keeping both axes at least 10 units.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ShapeScaler : MonoBehaviour, IPointerDownHandler, IDragHandler
{
    private Vector2 originalScale;
    private Vector2 dragStartPosition;
    private RectTransform rectTransform;

    private void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        originalScale = rectTransform.sizeDelta;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Anchor for the first drag event; OnDrag moves it forward after each step.
        dragStartPosition = eventData.position;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (rectTransform != null)
        {
            // Movement is incremental. With the start at (100,100) and the pointer at (105,90), a
            // size of 50 by 12 becomes 55 by 2, which the floor raises to 55 by 10.
            Vector2 delta = eventData.position - dragStartPosition;
            Vector2 newSize = rectTransform.sizeDelta + delta;
            newSize.x = Mathf.Max(10, newSize.x); // Set a minimum scale
            newSize.y = Mathf.Max(10, newSize.y); // Set a minimum scale
            rectTransform.sizeDelta = newSize;
            dragStartPosition = eventData.position;
        }
    }
}
