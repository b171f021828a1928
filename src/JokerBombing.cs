/*
 * Casts a bombing strike in two steps: SetBombing, on a frame where the skill timer is 0, starts
 * the animation and stores the targeted ground point. CastBombing later sends that stored point to
 * the server, which spawns the projectile above the caster, aimed at it.
 */
using UnityEngine;
using UnityEngine.Networking;

public class JokerBombing : NetworkBehaviour
{
    public AudioClip bombingSound;
    public GameObject bombingInstance;
    public float bombingHeight;

    AudioSource audioSource;
    NetworkAnimator networkAnimator;

    Vector3 bombingHitPosition;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();

        // Until SetBombing stores a point, a cast targets the world origin.
        bombingHitPosition = Vector3.zero;
    }

    void CastBombing()
    {
        networkAnimator.animator.ResetTrigger("IsBombing");

        audioSource.clip = bombingSound;
        audioSource.Play();

        if (isLocalPlayer)
        {
            CmdCastBombing(bombingHitPosition);
        }
    }

    [Command]
    void CmdCastBombing(Vector3 bombingHitPos)
    {
        Vector3 bombingStartPos  = transform.position;
        // Example: caster at (2,0,3), bombingHeight 10 and hit point (6,0,3) give start (2,10,3)
        // and bombingVel (4,-10,0), which both orients the spawn and is handed to BallBombing.
        bombingStartPos = new Vector3(bombingStartPos.x, bombingHeight, transform.position.z);

        Vector3 bombingVel = bombingHitPos - bombingStartPos;

        GameObject bombingInstanceClone = Instantiate(bombingInstance, bombingStartPos, Quaternion.LookRotation(bombingVel)) as GameObject;
        BallBombing bombingScript = bombingInstanceClone.GetComponent<BallBombing>();
        bombingScript.SetOwner(transform.name, bombingVel);
        NetworkServer.Spawn(bombingInstanceClone);
    }

    void Animating()
    {
        networkAnimator.SetTrigger("IsBombing");
    }

    public void SetBombing(float bombingTm, Vector3 bombingHitPos)
    {
        if (bombingTm == 0)
        {
            Animating();
            bombingHitPosition = bombingHitPos;
        }
    }
}
