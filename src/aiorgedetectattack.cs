/*
 * Server-side relay for the ogre's melee reach. On every physics step that a non-trigger collider
 * tagged Player or Monster stays inside this trigger, it hands the object to
 * AIOrgeAttack.SetAttack on a parent.
 */
using UnityEngine; 
using UnityEngine.Networking; 
 
public class AIOrgeDetectAttack : NetworkBehaviour 
{ 
    private AIOrgeAttack aiOrgeAttack; 
 
    void Start() 
    { 
        aiOrgeAttack = GetComponentInParent<AIOrgeAttack>(); 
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
         
        if (other.CompareTag("Player") || other.CompareTag("Monster")) 
        { 
            aiOrgeAttack.SetAttack(other.gameObject); 
        } 
    } 
} 
