using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Player skill, slot 2: one poison arrow from shootPoint. The controller's shared skill timer at
/// exactly 0 is the cast.
/// </summary>
public class ArcherVenomousAttack : NetworkBehaviour
{
    public AudioClip archerAttackSound;

    public GameObject venomousArrowInstance;
    public Transform shootPoint;
    public float venomousAttackForce;

    AudioSource audioSource;
    NetworkAnimator networkAnimator;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
    }

    public void SetVenomousAttack(float venomousAttackTm)
    {
        if (venomousAttackTm == 0)
            Animating();
    }

    void Animating()
    {
        networkAnimator.SetTrigger("IsVenomousAttacking");
    }

    /// <summary>
    /// Animation event run on every peer; only the owning client sends the spawn command.
    /// </summary>
    void VenomousShoot()
    {
        networkAnimator.animator.ResetTrigger("IsVenomousAttacking");
        audioSource.clip = archerAttackSound;
        audioSource.Play();

        if (isLocalPlayer)
            CmdVenomousShoot();
    }

    [Command]
    void CmdVenomousShoot()
    {
        GameObject arrow = Instantiate(venomousArrowInstance, shootPoint.position, Quaternion.LookRotation(shootPoint.right)) as GameObject;
        arrow.GetComponent<VenomousArrow>().SetOwner(transform.name);
        Rigidbody arrowRigidbody = arrow.GetComponent<Rigidbody>();
        arrowRigidbody.velocity = venomousAttackForce * shootPoint.forward;
        NetworkServer.Spawn(arrow);
    }
}
