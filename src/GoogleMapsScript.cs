using System.Collections;
using System.Globalization;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class GoogleMapsScript : MonoBehaviour
{
    public enum MapType { Roadmap, Satellite }

    [Header("Location")]
    public float lat = 51.5074f;
    public float lon = -0.1278f;
    public int zoom = 18;
    public MapType mapType = MapType.Roadmap;

    [Header("Service")]
    public string serviceUrl = "https://maps.example/staticmap";
    public int imageSize = 640; // pixels, width and height, while Display has no size

    [Header("")]
    public RawImage Display; // the map image under the drawing

    public bool IsEnabled()
    {
        return Display.gameObject.activeSelf;
    }

    public void SetRoadMap()
    {
        mapType = MapType.Roadmap;
        RefreshMap();
    }

    // Satellite imagery with road names.
    public void SetHybrid()
    {
        mapType = MapType.Satellite;
        RefreshMap();
    }

    // The location input's handler: "LAT,LON" in decimal degrees; a shown map is fetched again.
    public void SetLocation(string latLon)
    {
        string[] parts = latLon.Split(',');
        float newLat, newLon;
        // Anything other than exactly two numbers in range is ignored and the old location stays.
        // "." is the decimal separator whatever the locale, e.g. "51.5,-0.12".
        if (parts.Length != 2
            || !float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out newLat)
            || !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out newLon)
            || Mathf.Abs(newLat) > 90f || Mathf.Abs(newLon) > 180f)
        {
            return;
        }
        lat = newLat;
        lon = newLon;
        if (IsEnabled())
        {
            RefreshMap();
        }
    }

    public void SetMapOpacity(float opacity)
    {
        Color color = Display.color;
        color.a = opacity;
        Display.color = color;
    }

    public Texture GetMapAsTexture()
    {
        return Display.texture;
    }

    private IEnumerator loading; // the fetch under way, if any

    // The latest request wins: a fetch still under way is dropped, and its request released.
    public void RefreshMap()
    {
        // Only LoadMap runs as a coroutine here, so this stops just the old fetch.
        StopAllCoroutines();
        (loading as System.IDisposable)?.Dispose();
        loading = LoadMap();
        StartCoroutine(loading);
    }

    private IEnumerator LoadMap()
    {
        // The image is asked at Display's size, so one image pixel is one unit under the drawing.
        Rect rect = Display.rectTransform.rect;
        // A Display not yet laid out (under one pixel) falls back to imageSize.
        int width = rect.width >= 1f ? Mathf.RoundToInt(rect.width) : imageSize;
        int height = rect.height >= 1f ? Mathf.RoundToInt(rect.height) : imageSize;
        string url = serviceUrl
            + "?center=" + lat.ToString(CultureInfo.InvariantCulture) + "," + lon.ToString(CultureInfo.InvariantCulture)
            + "&zoom=" + zoom
            + "&size=" + width + "x" + height
            + "&maptype=" + (mapType == MapType.Roadmap ? "roadmap" : "hybrid");

        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning("Map request failed: " + request.error);
                // On failure the previous map image stays shown.
                FindFirstObjectByType<MapManager>().SetReconnectButton();
                yield break;
            }

            // The 2x2 size is only a start; LoadImage resizes the texture to the decoded image.
            Texture2D texture = new Texture2D(2, 2);
            texture.LoadImage(request.downloadHandler.data);
            // The old texture is destroyed first, so repeated refreshes don't pile up textures.
            Destroy(Display.texture);
            Display.texture = texture;
            FindFirstObjectByType<OverlayManager>().SetOverlayViewer(texture);
        }
    }
}
