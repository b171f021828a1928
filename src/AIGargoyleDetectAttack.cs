/*
 * Server-side trigger relay: each physics step that a non-trigger collider tagged Player or
 * Monster stays inside this trigger, its object is handed to the parent's
 * AIGargoyleAttack.SetAttack.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class AIGargoyleDetectAttack : NetworkBehaviour 
{
    AIGargoyleAttack aiGargoyleAttack;

    void Start()
    {
        aiGargoyleAttack = GetComponentInParent<AIGargoyleAttack>();
    }

    [ServerCallback]
    void OnTriggerStay(Collider other)
    {
        if (!NetworkServer.active)
            return;

        if (other.isTrigger)
            return;

        if (other.CompareTag("Player") || other.CompareTag("Monster"))
        {
            aiGargoyleAttack.SetAttack(other.gameObject);
        }
    }
}
