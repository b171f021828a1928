/*
 * Fires the player archer's basic shot. SetAttack(true) sets the IsAttacking animator trigger.
 * Shoot plays the sound on each instance that runs it, and only the local player sends CmdShoot.
 * CmdShoot builds the arrow on the server, sets its owner and velocity, and spawns it to the
 * clients.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ArcherAttack : NetworkBehaviour
{
    public AudioClip archerAttackSound;

    public GameObject arrowInstance;
    public Transform shootPoint;
    public float attackForce;

    AudioSource audioSource;
    NetworkAnimator networkAnimator;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
    }

    void Shoot()
    {
        networkAnimator.animator.ResetTrigger("IsAttacking");
        audioSource.clip = archerAttackSound;
        audioSource.Play();

        if (isLocalPlayer)
            CmdShoot();
    }

    [Command]
    void CmdShoot()
    {
        GameObject arrow = Instantiate(arrowInstance, shootPoint.position, Quaternion.LookRotation(shootPoint.right)) as GameObject;
        arrow.GetComponent<Arrow>().SetOwner(transform.name);
        Rigidbody arrowRigidbody = arrow.GetComponent<Rigidbody>();
        arrowRigidbody.velocity = attackForce * shootPoint.forward;
        NetworkServer.Spawn(arrow);
    }

    void Animating()
    {
        networkAnimator.SetTrigger("IsAttacking");
    }

    public void SetAttack(bool isAttacking)
    {
        // A false argument does nothing; the trigger is cleared only in Shoot.
        if (isAttacking)
            Animating();
    }
}
