/*
 * Sorts what enters the archer's sensing trigger on the server. Skill triggers, coins and crows
 * become motion spots, in that order of priority, and Monster-tagged objects become attack spots.
 * Player-tagged non-trigger colliders are reported as attack spots on every step they stay.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIArcherSpot : NetworkBehaviour
{
    AIMotion aiMotion;
    AIArcherAttack aiArcherAttack;

    void Start()
    {
        aiMotion = GetComponentInParent<AIMotion>();
        aiArcherAttack = GetComponentInParent<AIArcherAttack>();
    }

    [ServerCallback]
    void OnTriggerEnter(Collider other)
    {
        if (!NetworkServer.active)
            return;

        // Unlike OnTriggerStay, collider.isTrigger is not checked here, so trigger colliders are
        // classified too.
        if (other.GetComponent<SkillTrigger>() != null)
            aiMotion.SetSkillSpot(other.gameObject);
        else if (other.GetComponent<Coin>() != null)
            aiMotion.SetGoldSpot(other.gameObject);
        else if (other.GetComponent<Crow>() != null)
            aiMotion.SetPetSpot(other.gameObject);

        else if (other.CompareTag("Monster"))
            aiArcherAttack.SetSpot(other.gameObject);
    }

    [ServerCallback]
    void OnTriggerStay(Collider other)
    {
        if (!NetworkServer.active)
            return;

        if (other.isTrigger)
            return;

        if (other.CompareTag("Player"))
            aiArcherAttack.SetSpot(other.gameObject);
    }
}
