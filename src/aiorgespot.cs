/*
 * Relays what enters the ogre's detection trigger to the parent's AIMotion and AIOrgeAttack, on
 * the server only. Objects that enter are sorted by component (skill trigger, coin, crow) and then
 * by the Monster tag, and only the first match is reported. Players are reported instead on every
 * physics step while their solid collider stays inside.
 */
using UnityEngine; 
using UnityEngine.Networking; 
 
public class AIOrgeSpot : NetworkBehaviour 
{ 
    private AIMotion aiMotion; 
    private AIOrgeAttack aiOrgeAttack; 
 
    void Start() 
    { 
        aiMotion = GetComponentInParent<AIMotion>(); 
        aiOrgeAttack = GetComponentInParent<AIOrgeAttack>(); 
    } 
     
    [ServerCallback] 
    void OnTriggerEnter(Collider other) 
    { 
        if (!NetworkServer.active) 
        { 
            return; 
        } 
         
        // Order matters: an object carrying more than one of these is handled as the first one
        // matched.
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
            aiOrgeAttack.SetSpot(other.gameObject); 
        } 
    } 
     
    [ServerCallback] 
    void OnTriggerStay(Collider other) 
    { 
        if (!NetworkServer.active) 
        { 
            return; 
        } 
     
        if (other.isTrigger) 
        { 
            return; 
        } 
         
        if (other.CompareTag("Player")) 
        { 
            aiOrgeAttack.SetSpot(other.gameObject); 
        } 
    } 
} 
