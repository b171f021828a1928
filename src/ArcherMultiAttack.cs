using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Player skill, slot 0: one arrow from every shoot point at once. The controller's shared skill
/// timer at exactly 0 is the cast.
/// </summary>
public class ArcherMultiAttack : NetworkBehaviour
{
    public AudioClip archerAttackSound;

    public GameObject arrowInstance;
    public Transform[] shootPoints;
    public float multiAttackForce;

    AudioSource audioSource;
    NetworkAnimator networkAnimator;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
    }

    public void SetMultiAttack(float multiAttackTm)
    {
        if (multiAttackTm == 0)
            Animating();
    }

    void Animating()
    {
        networkAnimator.SetTrigger("IsMultiAttacking");
    }

    /// <summary>
    /// Animation event run on every peer; only the owning client sends the spawn command.
    /// </summary>
    void MultiShoot()
    {
        networkAnimator.animator.ResetTrigger("IsMultiAttacking");
        audioSource.clip = archerAttackSound;
        audioSource.Play();

        if (isLocalPlayer)
            CmdMultiShoot();
    }

    [Command]
    void CmdMultiShoot()
    {
        for (int i = 0; i < shootPoints.Length; i++)
        {
            GameObject arrow = Instantiate(arrowInstance, shootPoints[i].position, Quaternion.LookRotation(shootPoints[i].right)) as GameObject;
            arrow.GetComponent<Arrow>().SetOwner(transform.name);
            Rigidbody arrowRigidbody = arrow.GetComponent<Rigidbody>();
            arrowRigidbody.velocity = multiAttackForce * shootPoints[i].forward;
            NetworkServer.Spawn(arrow);
        }
    }
}
