/*
 * Forwards each non-trigger collider tagged Player or Monster that stays inside this trigger to
 * the parent's AIArcherAttack.SetAttack, every physics step, on the server.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIArcherDetectAttack : NetworkBehaviour
{
    AIArcherAttack aiArcherAttack;

    void Start()
    {
        aiArcherAttack = GetComponentInParent<AIArcherAttack>();
    }

    [ServerCallback]
    void OnTriggerStay(Collider other)
    {
        if (!NetworkServer.active)
            return;

        if (other.isTrigger)
            return;

        if (other.CompareTag("Player") || other.CompareTag("Monster"))
            aiArcherAttack.SetAttack(other.gameObject);
    }
}
