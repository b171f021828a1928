using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Server-side forward teleport, shortened at the first obstacle hit by a raycast.
/// </summary>
public class AIJokerTeleport : NetworkBehaviour {
	public AudioClip jokerTeleportSound;
	public GameObject teleportEffectInstance;

	public float collideOffset;
	public float rayHeight;
	public float teleportEffectHeight;
	public float checkSkillInterval;
	public float teleportMaxDistance;
	public float teleportInterval;

	public int castSkillProbability;

	// Component
	AudioSource audioSource;
	Rigidbody rigbody;
	AIMotion aiMotion;
	AIEffect aiEffect;
	AISkill aiSkill;

	// Global variables
	Vector3 teleportPosition;
	float skillTimer;

	public override void PreStartClient() {
		// Get components
		audioSource = GetComponent<AudioSource>();
		rigbody = GetComponent<Rigidbody>();
		aiMotion = GetComponent<AIMotion>();
		aiEffect = GetComponent<AIEffect>();
		aiSkill = GetComponent<AISkill>();

		// Algorithm
		teleportPosition = Vector3.zero;
		skillTimer = teleportInterval;
	}
	
	[ServerCallback]
	void Update() {
		if (!NetworkServer.active) {
			return;
		}

		// Algorithm
		skillTimer += Time.deltaTime;
	}

	public void CheckCastTeleport() {
		if (!IsInvoking("CheckTeleport")) {
			InvokeRepeating("CheckTeleport", checkSkillInterval, checkSkillInterval);
		}
	}

	void CheckTeleport() {
		// Check whether the AI Joker is dead, and the teleport skill
		if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != 1 ||
		    aiMotion.GetAIBehavior() == AIBehavior.Patrol) {
			if (IsInvoking("CheckTeleport")) {
				CancelInvoke("CheckTeleport");
			}
			return;
		}
		
		// Check whether the AI Joker is casting
		if (aiMotion.GetAIBehavior() == AIBehavior.Cast || aiMotion.GetAIBehavior() == AIBehavior.Attack ||
		    skillTimer < teleportInterval || aiEffect.CheckTremble() || aiEffect.CheckStun() || 
			Random.Range(0, 10) >= castSkillProbability) {
			return;
		}

		// Calculate the maximum teleport distance
		Vector3 teleportToMaxDistance = transform.forward * teleportMaxDistance;
		// The target is teleportMaxDistance straight ahead; walls are handled in Teleport.
		teleportPosition = transform.position + teleportToMaxDistance;

		// Set the skill timer to 0 and stop the navmesh agent
		skillTimer = 0;
		aiMotion.StopNavMeshAgent();
		Teleport();
	}

	void Teleport() {
		// Direction from AI Joker to teleport position
		Vector3 jokerToTeleport = teleportPosition - transform.position;
		jokerToTeleport.y = 0;

		// Check whether teleport position is impassable
		Ray teleportRay = new Ray();
		RaycastHit hit;
		teleportRay.origin = new Vector3(transform.position.x, 
		                                 rayHeight, 
		                                 transform.position.z);
		teleportRay.direction = jokerToTeleport.normalized;
		// The ray is cast at rayHeight so low ground is ignored; on a hit the Joker stops
		// collideOffset short of the wall.
		if (Physics.Raycast(teleportRay, out hit, jokerToTeleport.magnitude)) {
			Vector3 offset = teleportRay.direction * collideOffset;
			teleportPosition = hit.point - offset;
			// Y is only flattened when something was hit.
			teleportPosition.y = 0;
		}

		// The effect and sound play at the start position, so the pass happens before the move.
		RpcTeleport(transform.position);
		// Kinematic keeps physics from pushing the Joker while its position is forced each 0.1 s.
		rigbody.isKinematic = true;
		if (!IsInvoking("SetTeleportPosition")) {
			InvokeRepeating("SetTeleportPosition", 0, 0.1f);
		}

		// To make sure the AI Joker is unlocked to its virus OK position, I Invoke TeleportUnlock()
		if (IsInvoking("TeleportUnlock")) {
			CancelInvoke("TeleportUnlock");
		}
		// Restarting the unlock timer means overlapping teleports still end 0.32 s after the
		// latest one.
		Invoke("TeleportUnlock", 0.32f);

		// When AI Joker is fleeing, the action will set to attack after teleporting
		if (aiMotion.GetAIBehavior() == AIBehavior.Flee) {
			aiMotion.SetAIBehavior(AIBehavior.Attack);
		}
	}

	[ClientRpc]
	void RpcTeleport(Vector3 position) {
		// Audio section
		audioSource.clip = jokerTeleportSound;
		audioSource.Play();

		GameObject teleportEffect = Instantiate(teleportEffectInstance,
		                                        new Vector3(position.x, teleportEffectHeight, position.z),
		                                        Quaternion.LookRotation(transform.up)) as GameObject;
		Destroy(teleportEffect, teleportEffect.GetComponent<ParticleSystem>().startLifetime);
	}

	// Called by InvokeRepeating
	void SetTeleportPosition() {
		rigbody.MovePosition(teleportPosition);
		// Setting the transform as well as MovePosition places the body at once instead of on the
		// next physics step.
		transform.position = teleportPosition;
	}
	
	// Called by Invoke
	void TeleportUnlock() {
		if (IsInvoking("SetTeleportPosition")) {
			CancelInvoke("SetTeleportPosition");
		}
		rigbody.isKinematic = false;
	}
}
