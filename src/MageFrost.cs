using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The mage's frost aura channel as PlayerSkill clears it on the owning client when the skill slot
/// changes.
/// </summary>
public class MageFrost : NetworkBehaviour {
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
