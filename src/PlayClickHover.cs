/*
 * Has empty Start and Update methods, so it does nothing.
 */
using UnityEngine;
using UnityEngine.Playables;

public class PlayClickHover : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
