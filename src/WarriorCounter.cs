using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The warrior's counter as fire projectiles consult it: a hit is turned back while the Counter
/// animator state plays and the hit point lies in front.
/// </summary>
public class WarriorCounter : NetworkBehaviour
{
    Animator animator;

    public override void PreStartClient()
    {
        animator = GetComponent<Animator>();
    }

    public bool CheckCounter(Vector3 point)
    {
        return animator.GetCurrentAnimatorStateInfo(0).IsName("Counter") &&
                Vector3.Angle(transform.forward, point - transform.position) < 90.0f;
    }
}
