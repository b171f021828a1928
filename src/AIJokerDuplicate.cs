/*
 * Runs the joker AI's duplicate skill and steers the single copy it keeps. CheckCastDuplicate
 * stores a target and starts a repeating CheckDuplicate poll that cancels itself on death, a
 * skill-slot change or patrol. Once duplicateInterval has passed, the poll randomly enters Cast
 * and fires IsDuplicating. Duplicate plays the sound everywhere and, on the server, replaces any
 * old copy with a freshly spawned one. Attacks and turns are relayed to the copy only while
 * isConnected, which follows its ground distance from the joker.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIJokerDuplicate : NetworkBehaviour {
	public AudioClip duplicateSound;
	public GameObject duplicateInstance;

	public float connectDistance;
	public float checkSkillInterval;
	public float duplicateInterval;

	public int castSkillProbability;

	// Components
	AudioSource audioSource;
	NetworkAnimator networkAnimator;
	AIMotion aiMotion;
	AIEffect aiEffect;
	AISkill aiSkill;

	// Global variables
	GameObject jokerDuplication;
	/// <summary>
	/// Where the copy was spawned; turn directions are measured from here, not from the copy's
	/// current position.
	/// </summary>
	Vector3 jokerDuplicationPosition;
	float skillTimer;
	/// <summary>
	/// Counts spawned copies so each gets a distinct name suffix.
	/// </summary>
	int order;
	bool isConnected;
	GameObject targetSpot;

	public override void PreStartClient() {
		// Get components
		audioSource = GetComponent<AudioSource>();
		networkAnimator = GetComponent<NetworkAnimator>();
		aiMotion = GetComponent<AIMotion>();
		aiEffect = GetComponent<AIEffect>();
		aiSkill = GetComponent<AISkill>();

		// Algorithm
		skillTimer = duplicateInterval;
		order = 0;
		isConnected = false;
	}
	
	[ServerCallback]
	void Update() {
		if (!NetworkServer.active) {
			return;
		}

		// Algorithm
		skillTimer += Time.deltaTime;
	}

	public void CheckCastDuplicate(GameObject spotGO) {		
		targetSpot = spotGO;
		if (!IsInvoking("CheckDuplicate")) {
			InvokeRepeating("CheckDuplicate", checkSkillInterval, checkSkillInterval);
		}
	}

	void CheckDuplicate() {
		// Check whether the AI Joker is dead, and the duplicate skill
		if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != 0 ||
		    aiMotion.GetAIBehavior() == AIBehavior.Patrol) {
			if (IsInvoking("CheckDuplicate")) {
		    	CancelInvoke("CheckDuplicate");
			}
		    return;
		}
		
		// Check whether the AI Joker is casting
		if (aiMotion.GetAIBehavior() == AIBehavior.Cast || 
			aiMotion.GetAIBehavior() == AIBehavior.Flee ||
		    skillTimer < duplicateInterval || aiEffect.CheckTremble() || aiEffect.CheckStun() || 
			Random.Range(0, 10) >= castSkillProbability) {
		    // Unlike teleport, Flee also blocks this skill; the roll passes castSkillProbability
		    // ticks out of 10 on average.
		    return;
		}

		// Change the behavior
		skillTimer = 0;
		aiMotion.StopNavMeshAgent();
		aiMotion.SetAIBehavior(AIBehavior.Cast);
		networkAnimator.SetTrigger("IsDuplicating");
	}

	void Duplicate() {
		networkAnimator.animator.ResetTrigger("IsDuplicating");
		networkAnimator.animator.ResetTrigger("IsAttacking");

		// Audio section
		audioSource.clip = duplicateSound;
		audioSource.Play();
		
		// The trigger resets and audio run on every instance; spawning and the behavior change are
		// server-only.
		if (!isServer) {
			return;
		}
		
		// Algorithm
		SetDuplicate();
		aiMotion.SetAIBehavior(AIBehavior.Attack);
	}
	
	void SetDuplicate() {
		// Only one copy is tracked, so an existing one is destroyed before its replacement is
		// made.
		if (jokerDuplication != null) {
			Destroy(jokerDuplication);
		}
		
		// Instantiate the joker duplication instance
		jokerDuplication = Instantiate(duplicateInstance, 
		                               transform.position, 
		                               transform.rotation) as GameObject;
		jokerDuplication.GetComponent<JokerDuplication>().SetOwner(transform.name);
		NetworkServer.Spawn(jokerDuplication);
		jokerDuplication.GetComponent<JokerDuplication>().SetDuplicateColor(GetComponent<AISetup>().GetAIColor());
		jokerDuplicationPosition = transform.position;
		// For a joker named Joker1 the first copy becomes Joker1JokerDuplication0 and the next
		// Joker1JokerDuplication1.
		jokerDuplication.GetComponent<JokerDuplication>().SetUniqueName(transform.name + "JokerDuplication" + 
		                                                                order.ToString());
		order++;
	}

	public void CheckDuplicateAttack(bool isAttacking) {
		if (!isAttacking) {
			return;
		}

		// isConnected is refreshed only through CheckDuplicateTurning, so an attack relays on the
		// last measured state; a destroyed copy clears it.
		if (jokerDuplication == null) {
			isConnected = false;
		} else if (isConnected) {
			jokerDuplication.GetComponent<JokerDuplication>().SetAttack();
		}
	}

	public void CheckDuplicateTurning(bool isTurning) {
		if (jokerDuplication == null) {
			isConnected = false;
			return;
		} else {
			CheckConnect();
			if (isConnected && targetSpot != null) {
				jokerDuplication.GetComponent<JokerDuplication>().SetTurning(GetDuplicationToTarget(isTurning));
			}
		}
	}

	void CheckConnect() {
		Vector3 offset = jokerDuplication.transform.position - transform.position;
		// Height is dropped, so only ground distance counts: with connectDistance 5, an offset of
		// (3, 10, 4) gives 25, which is not under 25, so it is not connected.
		offset.y = 0;
		isConnected = offset.sqrMagnitude < connectDistance * connectDistance;
	}

	Vector3 GetDuplicationToTarget(bool isTurning) {
		Vector3 direction = Vector3.zero;

		// When not turning, the zero vector is what SetTurning receives.
		if (isTurning) {
			direction = targetSpot.transform.position - jokerDuplicationPosition;
			direction.y = 0;
		}

		return direction;
	}
}
