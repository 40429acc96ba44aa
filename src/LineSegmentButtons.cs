/*
 * Builds one clickable UI button per segment of a LineDrawController polyline and recolors it on
 * pointer events. Start creates a child "Buttons" object that holds all generated buttons. Update
 * compares the button count with the segment count (points minus one) and, on any mismatch,
 * destroys every button and regenerates the whole set. Each button is placed at its segment's
 * midpoint, rotated to the segment's angle and sized to the segment's length. Hover, exit and
 * click handlers are registered through AddEventTrigger and look up their button in
 * segmentButtons, whose order matches segment order.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class LineSegmentButtons : MonoBehaviour
{
    public LineDrawController lineDrawController;
    public Color normalColor = new Color(1f, 1f, 1f, 0f);
    public Color hoverColor = new Color(0.8f, 0.8f, 0.8f, 0.5f);
    public Color clickColor = new Color(0.6f, 0.6f, 0.6f, 0.7f);
    private Transform buttonsParent;
    private List<GameObject> segmentButtons = new List<GameObject>();

    void Start()
    {
        GameObject buttonsParentObj = new GameObject("Buttons");
        buttonsParent = buttonsParentObj.transform;
        buttonsParent.SetParent(transform);
    }

    void Update()
    {
        // Only the count is compared, so moving points without adding or removing any leaves the
        // old buttons where they were. With no points the target is -1, which never matches, so
        // this branch runs every frame but creates nothing.
        if (segmentButtons.Count != lineDrawController.Points.Count - 1)
        {
            foreach (GameObject segmentButton in segmentButtons)
            {
                Destroy(segmentButton);
            }

            segmentButtons.Clear();

            CreateButtonsForLineSegments();
        }
    }
    public void CreateButtonsForLineSegments()
    {
        for (int i = 0; i < lineDrawController.Points.Count - 1; i++)
        {
            Vector3 startPoint = lineDrawController.Points[i].transform.position;
            Vector3 endPoint = lineDrawController.Points[i + 1].transform.position;

            Vector3 direction = endPoint - startPoint;
            float distance = direction.magnitude;
            Vector3 midPoint = startPoint + direction / 2f;
            // Example: points at (0,0) and (3,4) give a distance of 5, a midpoint of (1.5,2) and
            // an angle of about 53.13 degrees, so the button's local x axis runs along the
            // segment.
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

            // Create a button GameObject for the current line segment
            GameObject buttonObject = new GameObject("SegmentButton_" + i);

            // Set the position and rotation of the button
            buttonObject.transform.position = midPoint;
            buttonObject.transform.rotation = Quaternion.Euler(0f, 0f, angle);
            buttonObject.transform.SetParent(buttonsParent);

            // Add a button component
            Button buttonComponent = buttonObject.AddComponent<Button>();

            // Assign a click event listener
            int segmentIndex = i; // Capture the index in a local variable
            // The listener captures the per-iteration copy; capturing i itself would leave every
            // listener with the final loop value.
            buttonComponent.onClick.AddListener(() => ButtonClicked(segmentIndex));

            // Add an Image component for the button graphics
            Image buttonImage = buttonObject.AddComponent<Image>();
            buttonImage.color = normalColor;

            // Adjust the size of the RectTransform to fit the line segment
            RectTransform buttonRect = buttonObject.GetComponent<RectTransform>();
            // Width spans the full segment and height equals the line renderer's start width, so
            // the hit area covers the drawn stroke.
            buttonRect.sizeDelta = new Vector2(distance, lineDrawController.lr.startWidth * 1);

            // Add an EventTrigger component
            EventTrigger eventTrigger = buttonObject.AddComponent<EventTrigger>();

            AddEventTrigger((entry) => { return entry.eventID == EventTriggerType.PointerEnter; }, eventTrigger, 
            () => { SetButtonColor(segmentIndex, hoverColor); });
            
            AddEventTrigger((entry) => { return entry.eventID == EventTriggerType.PointerExit; }, eventTrigger, 
            () => { SetButtonColor(segmentIndex, normalColor); });

            AddEventTrigger((entry) => { return entry.eventID == EventTriggerType.PointerClick; }, eventTrigger, 
            () => { SetButtonColor(segmentIndex, clickColor); });

            segmentButtons.Add(buttonObject);
        }
    }
    void SetButtonColor(int segmentIndex, Color color)
    {
        segmentButtons[segmentIndex].GetComponent<Image>().color = color;
    }

    void ButtonClicked(int segmentIndex)
    {
        Debug.Log("Button Clicked on Line Segment " + segmentIndex);
    }

    void AddEventTrigger(System.Func<EventTrigger.Entry, bool> condition, EventTrigger trigger, UnityEngine.Events.UnityAction callback)
    {
        // Picks the first EventTriggerType whose probe entry satisfies condition; PointerEnter is
        // used when condition is null or matches nothing.
        EventTriggerType eventType = EventTriggerType.PointerEnter;
        if (condition != null)
        {
            foreach (EventTriggerType type in System.Enum.GetValues(typeof(EventTriggerType)))
            {
                if (condition(new EventTrigger.Entry { eventID = type }))
                {
                    eventType = type;
                    break;
                }
            }
        }

        EventTrigger.Entry entry = new EventTrigger.Entry
        {
            eventID = eventType,
            callback = new EventTrigger.TriggerEvent()
        };

        // The wrapper drops the BaseEventData argument so parameterless actions can be attached.
        entry.callback.AddListener((eventData) => callback.Invoke());

        trigger.triggers.Add(entry);
    }
}
