/*
 * Server-side relay for ranged attacks. On each physics step that a solid collider tagged Player
 * stays in this trigger, the object goes to SetRangeAttack on the parent AIOrgeAttack; monsters
 * are not reported here.
 */
using UnityEngine; 
using UnityEngine.Networking; 
 
public class AIOrgeDetectRangeAttack : NetworkBehaviour 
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
         
        if (other.CompareTag("Player")) 
        { 
            aiOrgeAttack.SetRangeAttack(other.gameObject); 
        } 
    } 
} 
