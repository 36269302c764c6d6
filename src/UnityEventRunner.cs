/*
 * Exposes a serialized UnityEvent through a public method, so other events or code can invoke it.
 */
using UnityEngine;
using UnityEngine.Events;

public class UnityEventRunner : MonoBehaviour
{
    public UnityEvent unityEvent;

    public void ExecuteUnityEvent()
    {
        unityEvent.Invoke();
    }
}
