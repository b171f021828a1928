using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Passes each non-trigger player or monster inside the attack trigger to AIJokerAttack every
/// physics step.
/// </summary>
public class AIJokerDetectAttack : NetworkBehaviour {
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
		
		// Check whether the targets are player or monster
		if (other.CompareTag("Player") || other.CompareTag("Monster")) {
			aiJokerAttack.SetAttack(other.gameObject);
		}
	}
}
