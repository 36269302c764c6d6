/*
 * Keeps the UI scaled to the window. Each frame, the CanvasScaler's reference width is set to 1.8
 * times the screen width, with 1980 as the minimum, and multiplied by a zoom clamped to zoomClamp.
 * At most every 0.2 s it forces a canvas update when the screen size differs from the stored size.
 */
using UnityEngine.UI;
using UnityEngine;

public class AspectRatio : MonoBehaviour
{
    int lastWidth;
    int lastHeight;
    float refreshTimer;

    CanvasScaler canvasScaler;

    public float zoomChangeAmount;
    public Vector2 zoomClamp;
    public float zoom = 1.0f;

    void Awake()
    {
        
    }

    void Start()
    {
        canvasScaler = GetComponent<CanvasScaler>();
        Application.targetFrameRate = 60;
    }

    void Update()
    {
        Vector2 referenceResolution = canvasScaler.referenceResolution;

        // For example, a width of 1000 gives 1800, which is below the floor, so 1980 is used; a
        // width of 1920 gives 3456, and a zoom of 1.2 makes that 4147.2.
        if(Screen.width * 1.8f >= 1980f)
        {
            referenceResolution.x = Screen.width * 1.8f;
        }
        else
        {
            referenceResolution.x = 1980f;
        }
        // The height is zero, so multiplying by zoom keeps it zero.
        referenceResolution.y = 0;
        zoom = Mathf.Clamp(zoom, zoomClamp.x, zoomClamp.y);
        canvasScaler.referenceResolution = referenceResolution * zoom;

        if (Time.time >= refreshTimer)
        {
            // Moving the timer 0.2 s ahead lets the size check below run at most five times a
            // second.
            refreshTimer = Time.time + 0.2f;
        }
        else
        {
            return;
        }

        if (lastWidth != Screen.width)
        {
            Canvas.ForceUpdateCanvases();
        }
        else if (lastHeight != Screen.height)
        {
            Canvas.ForceUpdateCanvases();
        }
    }
}
