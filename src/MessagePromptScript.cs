using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Linq;

/// <summary>
/// Shows one message at a time. Queued messages follow in order, and each is hidden after a time
/// based on its length.
/// </summary>
public class MessagePromptScript : MonoBehaviour
{
    [Header("References")]
    public TextMeshProUGUI prompt;
    public GameObject MessagePrompt;
    private Queue<PromptData> messageQueue = new Queue<PromptData>();
    private bool isDisplayingMessage = false;
    /// <summary>
    /// With the 2.2 second minimum, messages of up to 27 characters show for 2.2 seconds and 50
    /// characters show for 4. The bold tags are not counted.
    /// </summary>
    private float messageDisplayTimePerCharacter = 0.08f;
    private Coroutine currentCoroutine = null; // Track current coroutine

    private void Start()
    {
        MessagePrompt.gameObject.SetActive(false);
    }

    public void SendPrompt(string message, bool overrideCurrent = false, bool isBold = true) 
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return; // Skip if the message is null, empty, or consists of whitespace
        }

        // Clears the queue and shows this message at once. A running queue loop keeps waiting
        // while it is visible, since the loop only watches whether the prompt is active.
        if (overrideCurrent)
        {
            // Clear the queue and stop the current display
            messageQueue.Clear();
            if (currentCoroutine != null)
            {
                StopCoroutine(currentCoroutine);
            }
            MessagePrompt.SetActive(false);
            prompt.text = "";
            
            DisplayMessage(message, isBold);
        }
        else
        {
            // Add the new message to the queue
            messageQueue.Enqueue(new PromptData(message, isBold));

            // If no message is currently being displayed, start the queue processing
            if (!isDisplayingMessage)
            {
                StartCoroutine(DisplayNextMessage());
            }
        }
    }

    public void ClearPrompt()
    {
        messageQueue.Clear();
        if (currentCoroutine != null)
        {
            StopCoroutine(currentCoroutine);
        }
        MessagePrompt.SetActive(false);
        prompt.text = "";
        isDisplayingMessage = false;
    }

    private void DisplayMessage(string message, bool isBold)
    {
        // Show the prompt and set text
        MessagePrompt.SetActive(true);
        prompt.text = isBold ? $"<b>{message}</b>" : message;
        UpdateSize();

        // Calculate display duration
        float displayDuration = Mathf.Max(2.2f, message.Length * messageDisplayTimePerCharacter);

        // Start a timer to hide the message
        currentCoroutine = StartCoroutine(HideMessageAfterDelay(displayDuration));
    }

    private IEnumerator DisplayNextMessage()
    {
        isDisplayingMessage = true;

        while (messageQueue.Count > 0)
        {
            // The queue advances only once the prompt is hidden, whether by the timer, an override
            // or ClearPrompt.
            if (!MessagePrompt.activeSelf) // Ensure no message is currently being displayed
            {
                var nextMessage = messageQueue.Dequeue();
                DisplayMessage(nextMessage.message, nextMessage.isBold);

                // Wait until the message display finishes
                yield return new WaitUntil(() => !MessagePrompt.activeSelf);
            }
            else
            {
                yield return null; // Wait until the current message finishes
            }
        }

        isDisplayingMessage = false;
    }

    private IEnumerator HideMessageAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        MessagePrompt.SetActive(false);
        prompt.text = "";
    }

    private void UpdateSize()
    {
        // Get the preferred size of the text
        prompt.ForceMeshUpdate();
        // Infinite limits give the unwrapped size, so the width fits the longest line.
        // ForceMeshUpdate runs first so the new text is the one measured.
        var textSize = prompt.GetPreferredValues(Mathf.Infinity, Mathf.Infinity);
        float originalFontSize = prompt.fontSize;

        // Add some padding to the width and height
        float padding = 30f; // Horizontal padding
        float heightPadding = originalFontSize + 16f; // Vertical padding based on font size + margin

        // Adjust based on the wrapping
        float width = textSize.x + padding;
        float height = heightPadding;

        if (prompt.text.Contains("\n")) // Manually added line breaks
        {
            int lines = prompt.text.Split('\n').Length;
            // Example: a font size of 20 with three lines gives a height of 76.
            height = (originalFontSize * lines) + 16f; // Add per-line height
        }

        // Update RectTransform size dynamically
        RectTransform rectTransform = MessagePrompt.GetComponent<RectTransform>();
        if (rectTransform != null)
        {
            rectTransform.sizeDelta = new Vector2(width, height);
        }
    }

    private struct PromptData
    {
        public string message;
        public bool isBold;

        public PromptData(string message, bool isBold)
        {
            this.message = message;
            this.isBold = isBold;
        }
    }
}
