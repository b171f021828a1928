using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The warrior's block as projectiles consult it, on players and AIs alike: a hit is blocked while
/// the Block animator state plays and the hit point lies in front.
/// </summary>
public class WarriorBlock : NetworkBehaviour
{
    Animator animator;

    public override void PreStartClient()
    {
        animator = GetComponent<Animator>();
    }

    public bool CheckBlocking(Vector3 point)
    {
        return animator.GetCurrentAnimatorStateInfo(0).IsName("Block") &&
                Vector3.Angle(transform.forward, point - transform.position) < 90.0f;
    }
}
