using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The mage's lightning channel as PlayerSkill clears it on the owning client when the skill slot
/// changes.
/// </summary>
public class MageLightning : NetworkBehaviour {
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
