using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MapManager : MonoBehaviour
{
    [Header("State")]
    public bool IsMap; // a map lies under the drawing
    public bool isCustomMap; // a reference image lies under the drawing

    [Header("UI")]
    public GameObject GoogleMapsTab; // map settings: type buttons and opacity
    public Slider OpacitySlider;
    public Button MapButton; // adds or removes the map
    public GameObject ReconnectButton; // shown when the map could not be fetched
    public ColorBlock AddColor;
    public ColorBlock RemoveColor;

    public void ToggleMap()
    {
        ShowMap(!IsMap);
        if (IsMap)
        {
            if (isCustomMap)
            {
                FindFirstObjectByType<Toolbar>().RemoveReferenceImage();
            }
            FindFirstObjectByType<GoogleMapsScript>().RefreshMap();
        }

        FindFirstObjectByType<SaveManager>().hasUnsavedChanges = true;
    }

    // The map could not be fetched: keep the map tab and offer to try again.
    public void SetReconnectButton()
    {
        IsMap = true;
        GoogleMapsTab.SetActive(true);
        ReconnectButton.SetActive(true);
        MapButton.colors = RemoveColor;
    }

    // The reconnect button.
    public void Reconnect()
    {
        ReconnectButton.SetActive(false);
        FindFirstObjectByType<GoogleMapsScript>().RefreshMap();
    }

    // A drawing without a map (waits a frame for the new drawing to replace the old one).
    public IEnumerator DisableGoogleMapsTab()
    {
        yield return null;
        ShowMap(false);
    }

    // A loaded drawing with a map (after the new drawing's DisableGoogleMapsTab, which hid the map).
    public IEnumerator InitGoogleMapsTab()
    {
        yield return null;
        isCustomMap = false;
        ShowMap(true);
    }

    // A loaded drawing with a reference image.
    public IEnumerator InitCustomMapTab()
    {
        yield return null;
        isCustomMap = true;
        FindFirstObjectByType<Toolbar>().SetCustomMapTab();
    }

    // Shows or hides the map and its tab, with the map button set to add or remove it.
    private void ShowMap(bool isMap)
    {
        IsMap = isMap;
        FindFirstObjectByType<GoogleMapsScript>().Display.gameObject.SetActive(isMap);
        GoogleMapsTab.SetActive(isMap);
        ReconnectButton.SetActive(false);
        MapButton.colors = isMap ? RemoveColor : AddColor;
    }
}
