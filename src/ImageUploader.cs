using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Only holds the Image reference; nothing here loads or sets pictures.
/// </summary>
public class ImageUploader : MonoBehaviour
{
    public Image image; // UI element to display the image
}
