using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The AI mage's lightning channel as the server clears it on a skill slot change or a stun.
/// </summary>
public class AIMageLightning : NetworkBehaviour
{
    public ParticleSystem lightningEffect;

    /// <summary>
    /// Stops and clears the channel's effect and cancels its timers; safe when nothing runs.
    /// </summary>
    public void ClearLighting()
    {
        CancelInvoke();
        lightningEffect.Stop();
        lightningEffect.Clear();
    }
}
