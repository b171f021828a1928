/*
 * Lets a Joker fire bounce balls: SetAttack fires the networked attack trigger, and BounceAttack
 * plays the sound and, for the local player only, asks the server to spawn a ball.
 */
using UnityEngine;
using UnityEngine.Networking;

public class JokerAttack : NetworkBehaviour
{
    public AudioClip jokerAttackSound;
    public GameObject bounceBall;
    public Transform shootPoint;

    AudioSource audioSource;
    NetworkAnimator networkAnimator;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
    }

    void BounceAttack()
    {
        // Clears the trigger so a leftover trigger cannot start the attack animation again.
        networkAnimator.animator.ResetTrigger("IsAttacking");

        audioSource.clip = jokerAttackSound;
        audioSource.Play();

        if (isLocalPlayer)
        {
            CmdBounceAttack();
        }
    }

    [Command]
    void CmdBounceAttack()
    {
        // Runs on the server; the owner is set before Spawn so the server's copy, which resolves
        // hits, knows its caster by this object's name.
        GameObject bounceBallInstance = Instantiate(bounceBall, shootPoint.position, shootPoint.rotation) as GameObject;
        var bounceBallScript = bounceBallInstance.GetComponent<BounceBall>();
        bounceBallScript.SetBounceBallOwner(transform.name);
        NetworkServer.Spawn(bounceBallInstance);
    }



    void Animating()
    {
        networkAnimator.SetTrigger("IsAttacking");
    }

    public void SetAttack(bool isAttacking)
    {
        if (isAttacking)
        {
            Animating();
        }
    }
}
