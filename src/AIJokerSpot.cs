using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Routes what enters the Joker's spot range: pickups to AIMotion, monsters and players to
/// AIJokerAttack.
/// </summary>
public class AIJokerSpot : NetworkBehaviour {
	// Reference
	AIMotion aiMotion;
	AIJokerAttack aiJokerAttack;
	
	void Start() {
		// Get component
		aiMotion = GetComponentInParent<AIMotion>();
		aiJokerAttack = GetComponentInParent<AIJokerAttack>();
	}
	
	[ServerCallback]
	void OnTriggerEnter(Collider other) {
		// Check
		if (!NetworkServer.active) {
			return;
		}
		
		//Check whether the targets is skill, gold, pet or monster
		if (other.GetComponent<SkillTrigger>() != null) {
			aiMotion.SetSkillSpot(other.gameObject);
		} else if (other.GetComponent<Coin>() != null) {
			aiMotion.SetGoldSpot(other.gameObject);
		} else if (other.GetComponent<Crow>() != null) {
			aiMotion.SetPetSpot(other.gameObject);
		} else if (other.CompareTag("Monster")) {
			aiJokerAttack.SetSpot(other.gameObject);
		}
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
		
		// Check whether the target is the player
		if (other.CompareTag("Player")) {
			aiJokerAttack.SetSpot(other.gameObject);
		}
	}

}
