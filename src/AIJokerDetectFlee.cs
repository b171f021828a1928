using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Reports players entering and leaving the flee zone so AIJokerAttack can start and stop fleeing.
/// </summary>
public class AIJokerDetectFlee : NetworkBehaviour {
	// Reference
	AIJokerAttack aiJokerAttack;

	void Start () {
		// Get component
		aiJokerAttack = GetComponentInParent<AIJokerAttack>();
	}

	[ServerCallback]
	void OnTriggerStay(Collider other) {
		// Check
		if (!NetworkServer.active) {
			return;
		}
		
		// Check
		if (other.isTrigger) {
			return;
		}
		
		// Check whether the targets are player
		if (other.CompareTag("Player")) {
			aiJokerAttack.SetFleeBegin(other.gameObject);
		}
	}

	[ServerCallback]
	void OnTriggerExit(Collider other) {
		// Check
		if (!NetworkServer.active) {
			return;
		}
		
		// Check
		if (other.isTrigger) {
			return;
		}
		
		// Check whether the targets are player
		if (other.CompareTag("Player")) {
			aiJokerAttack.SetFleeOver(other.gameObject);
		}
	}
}
