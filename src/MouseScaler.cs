/*
 * Each frame, eases this RectTransform's x and y scale toward the pan script's current zoom,
 * rounded and divided by 2000, and never lets it drop below minSclae; the z scale is kept as it
 * is.
 */
using UnityEngine;
public class MouseScaler : MonoBehaviour
{
    PanScript panelPanner;
    RectTransform rectTransform;
    public float smoothTime = 0.1f;
    public float minSclae = 0.1f;
    float scaleVelocity;
    float targetScale;


    void Start()
    {
        panelPanner = FindFirstObjectByType<PanScript>();
        rectTransform = GetComponent<RectTransform>();
    }

    void Update()
    {
        targetScale = panelPanner.CurrentZoom;
        targetScale = Mathf.Round(targetScale);


        // The x scale is the value being eased, and y is set to match it; a zoom of 3000 gives a
        // target scale of 1.5.
        float scale = Mathf.SmoothDamp(rectTransform.localScale.x,
                            targetScale/2000,
                            ref scaleVelocity,
                            smoothTime);

        scale = Mathf.Max(scale, minSclae);
        rectTransform.localScale = new Vector3(scale, scale, rectTransform.localScale.z);
    }
}
