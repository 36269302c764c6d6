/*
 * Plays the hover clip through AudioManager when the pointer enters this object, and the click
 * clip when the pointer presses on it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonAudio : MonoBehaviour, IPointerEnterHandler, IPointerDownHandler
{
    public AudioClip hoverSound, clickSound;

    public void OnPointerDown(PointerEventData eventData)
    {
        AudioManager.instance.PlayClip(clickSound);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        AudioManager.instance.PlayClip(hoverSound);
    }
}
