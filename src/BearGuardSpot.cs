/*
 * On the server, each solid Player-tagged collider that stays in this trigger is offered to the
 * parent BearGuard as a target, which ignores dead bodies.
 */
using UnityEngine;
using UnityEngine.Networking;

public class BearGuardSpot : NetworkBehaviour
{
    private BearGuard bearGuard;

    void Start()
    {
        bearGuard = GetComponentInParent<BearGuard>();
    }

    [ServerCallback]
    void OnTriggerStay(Collider other)
    {
        if (other.isTrigger)
        {
            return;
        }
        // SetSpot takes a new target only when none is set or the current one is the owner.
        if(other.CompareTag("Player"))
        {
            bearGuard.SetSpot(other.gameObject);
        }
    }
}
