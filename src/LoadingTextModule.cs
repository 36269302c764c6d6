/*
 * Animates a "Loading" label, adding one dot every 0.4 s from zero to three dots and then starting
 * over, so a full cycle takes 1.6 s.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingTextModule : MonoBehaviour
{
    public Text text;

    float loadingTimer;
    int dotCount;

    void Update()
    {
        if (Time.time >= loadingTimer)
        {
            loadingTimer = Time.time + .4f;

            text.text = "Loading";
            for (int i = 0; i < dotCount; i++)
            {
                text.text += ".";
            }
            dotCount++;

            if (dotCount > 3)
            {
                dotCount = 0;
            }
        }
    }
}
