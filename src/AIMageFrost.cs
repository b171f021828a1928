using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The AI mage's frost aura channel as the server clears it on a skill slot change or a stun.
/// </summary>
public class AIMageFrost : NetworkBehaviour
{
    public ParticleSystem frostEffect;

    /// <summary>
    /// Stops and clears the channel's effect and cancels its timers; safe when nothing runs.
    /// </summary>
    public void ClearFrosting()
    {
        CancelInvoke();
        frostEffect.Stop();
        frostEffect.Clear();
    }
}
