using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

/// <summary>
/// Player twin of AIGargoyleCure's check: while the Cure animator state plays and the player is not
/// stunned, physical hits are ignored.
/// </summary>
public class GargoyleCure : NetworkBehaviour
{
    public AudioClip cureHitSound;
    NetworkAnimator networkAnimator;
    AudioSource audioSource;
    PlayerEffect playerEffect;

    public override void PreStartClient()
    {
        networkAnimator = GetComponent<NetworkAnimator>();
        audioSource = GetComponent<AudioSource>();
        playerEffect = GetComponent<PlayerEffect>();
    }

    /// <summary>
    /// Every true result also sends a hit-sound RPC, so each call that blocks a hit plays the sound.
    /// </summary>
    public bool CheckCure()
    {
        if (networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName("Cure") &&
                !playerEffect.CheckStun())
        {
            RpcPlayCureHitSound();
            return true;
        }
        return false;
    }

    [ClientRpc]
    void RpcPlayCureHitSound()
    {
        audioSource.clip = cureHitSound;
        audioSource.Play();
    }
}
