using UnityEngine;

/// <summary>
/// Plays the launcher's interface sounds through one audio source.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager instance;

    public AudioSource audioSource;
    public AudioClip switchViewsClip;

    void Awake()
    {
        instance = this;
    }

    public void PlayClip(AudioClip clip)
    {
        if (clip != null)
        {
            audioSource.PlayOneShot(clip);
        }
    }
}
