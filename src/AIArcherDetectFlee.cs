/*
 * On the server, reports non-trigger Player colliders to the parent's AIArcherAttack: SetFleeBegin
 * on every physics step while one stays inside this trigger, SetFleeOver once when it leaves.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIArcherDetectFlee : NetworkBehaviour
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

        if (other.CompareTag("Player"))
            aiArcherAttack.SetFleeBegin(other.gameObject);
    }

    [ServerCallback]
    void OnTriggerExit(Collider other)
    {
        if (!NetworkServer.active)
            return;

        if (other.isTrigger)
            return;

        if (other.CompareTag("Player"))
            aiArcherAttack.SetFleeOver(other.gameObject);
    }
}
