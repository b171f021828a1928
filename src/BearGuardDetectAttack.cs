/*
 * On the server, each solid Player-tagged collider that stays in this trigger goes to the parent
 * BearGuard's SetAttack, which ignores the owner and attacks only its current target.
 */
using UnityEngine;
using UnityEngine.Networking;

public class BearGuardDetectAttack : NetworkBehaviour
{
    private BearGuard bearGuard;

    void Start()
    {
        bearGuard = GetComponentInParent<BearGuard>();
    }

    [ServerCallback]
    void OnTriggerStay(Collider other)
    {
        // Skipping trigger colliders means only solid bodies, not other trigger volumes, are
        // reported.
        if (other.isTrigger)
        {
            return;
        }
        if (other.CompareTag("Player"))
        {
            bearGuard.SetAttack(other.gameObject);
        }
    }
}
