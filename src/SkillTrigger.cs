using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Skill pickup: the player or AI that touches it moves its skill slot on, and the pickup is used
/// up.
/// </summary>
public class SkillTrigger : NetworkBehaviour
{
    [ServerCallback]
    void OnTriggerEnter(Collider other)
    {
        if (other.GetComponent<PlayerSkill>() != null)
        {
            other.GetComponent<PlayerSkill>().ChangeSkill();
            Destroy(gameObject);
        }
        else if (other.GetComponent<AISkill>() != null)
        {
            other.GetComponent<AISkill>().ChangeSkill();
            Destroy(gameObject);
        }
    }
}
