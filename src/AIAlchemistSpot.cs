/*
 * Feeds the alchemist's AI from trigger contacts, on the server only. On entry, skill triggers,
 * coins and crows become AIMotion spots and monsters go to AIAlchemistAttack.SetSpot. Players are
 * passed on every frame they stay. Start finds both scripts with GetComponentInParent, on this
 * object or above it.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIAlchemistSpot : NetworkBehaviour
{
    AIMotion aiMotion;
    AIAlchemistAttack aiAlchemistAttack;

    void Start()
    {
        aiMotion = GetComponentInParent<AIMotion>();
        aiAlchemistAttack = GetComponentInParent<AIAlchemistAttack>();
    }

    [ServerCallback]
    void OnTriggerEnter(Collider other)
    {
        if (!NetworkServer.active)
        {
            return;
        }

        // The first matching check wins, so a collider carrying several of these components is
        // handled only by the earliest branch.
        if (other.GetComponent<SkillTrigger>() != null)
        {
            aiMotion.SetSkillSpot(other.gameObject);
        }
        else if (other.GetComponent<Coin>() != null)
        {
            aiMotion.SetGoldSpot(other.gameObject);
        }
        else if (other.GetComponent<Crow>() != null)
        {
            aiMotion.SetPetSpot(other.gameObject);
        }
        else if (other.CompareTag("Monster"))
        {
            aiAlchemistAttack.SetSpot(other.gameObject);
        }
    }

    [ServerCallback]
    void OnTriggerStay(Collider other)
    {
        if (!NetworkServer.active)
        {
            return;
        }

        // Other sensing spheres are skipped, so a player is spotted by its body only.
        if (other.isTrigger)
        {
            return;
        }

        if (other.CompareTag("Player"))
        {
            aiAlchemistAttack.SetSpot(other.gameObject);
        }
    }
}
