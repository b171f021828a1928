using UnityEngine;
using UnityEngine.Networking;

public class HuntressAttack : NetworkBehaviour
{
    public AudioClip huntressAttackSound;

    public GameObject arrowInstance;        // Arrow prefab for huntress
    public Transform shootPoint;            // Shoot point of player
    public float attackForce;               // Arrow shoots force

    private AudioSource audioSource;
    private NetworkAnimator networkAnimator;


    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
    }

    // Method in Animator Event Editor, Performed when huntress shoot for enemy
    void HuntressShoot()
    {

        // When Huntress shoot, Off trigger at animator editor
        networkAnimator.animator.ResetTrigger("IsAttacking");
        audioSource.clip = huntressAttackSound;
        audioSource.Play();
        if (isLocalPlayer)
        {
            
            // The local player spawns an arrow
            CmdShoot();
        }
    }

    // Calling method in server, Spawn the arrow
    [Command]
    void CmdShoot()
    {

        // Instantiate Arrow for local player
        GameObject arrowClone = (GameObject)Instantiate(arrowInstance, shootPoint.position, Quaternion.LookRotation(shootPoint.right));
        // The owner name lets the arrow credit its hit to this player.
        arrowClone.GetComponent<Arrow>().SetOwner(transform.name);
        Rigidbody arrowRigidbody = arrowClone.GetComponent<Rigidbody>();

        // Addforce for arrow to attack direction
        arrowRigidbody.velocity = attackForce * shootPoint.forward;

        // Running the spawn for all clients
        NetworkServer.Spawn(arrowClone);
    }

    // Animating for IsAttacking, Set trigger at animator editor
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
