/*
 * Rate-limits refreshes. ProcessNetwork waits until LauncherManager reports its config loaded,
 * then sets lastUpdateTime 400 unscaled seconds ahead. NeedsUpdate stays false until that time
 * passes.
 */
using System.Threading.Tasks;
using UnityEngine;

public class NetworkedModule : MonoBehaviour
{
    [HideInInspector]
    public float lastUpdateTime = 0;

    public bool NeedsUpdate()
    {
        if (Time.unscaledTime >= lastUpdateTime)
            return true;

        return false;
    }

    public virtual async Task ProcessNetwork()
    {
        if (!NeedsUpdate())
            return;

        while (!LauncherManager.instance.loadedConfig)
        {
            await Task.Delay(1);
        }
        
        lastUpdateTime = Time.unscaledTime + 400;
    }
}
