/*
 * Scrolls a RawImage's texture by moving its uvRect by scrollDir × scrollSpeed × deltaTime each
 * frame. A direction of (1,0) at speed 0.5 moves it half a texture per second.
 */
using UnityEngine;
using UnityEngine.UI;

public class RawImageScroll : MonoBehaviour
{
    public Vector2 scrollDir;
    public float scrollSpeed;
    public RawImage _image;

    void Start()
    {
        _image = GetComponent<RawImage>();
    }

    void Update()
    {
        Rect uv = _image.uvRect;
        uv.x += scrollDir.x * scrollSpeed * Time.deltaTime;
        uv.y += scrollDir.y * scrollSpeed * Time.deltaTime;
        _image.uvRect = uv;
    }
}
