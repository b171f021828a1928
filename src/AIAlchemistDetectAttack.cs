/*
 * On the server, a child trigger passes each solid Player or Monster collider it touches to the
 * parent's AIAlchemistAttack.SetAttack.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIAlchemistDetectAttack : NetworkBehaviour
{
    AIAlchemistAttack aiAlchemistAttack;

    void Start()
    {
        aiAlchemistAttack = GetComponentInParent<AIAlchemistAttack>();
    }

    [ServerCallback]
    void OnTriggerStay(Collider other)
    {
        if (other.isTrigger)
        {
            return;
        }

        if (other.CompareTag("Player") || other.CompareTag("Monster"))
        {
            aiAlchemistAttack.SetAttack(other.gameObject);
        }
    }
}
