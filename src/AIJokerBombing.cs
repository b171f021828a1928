/*
 * Drives the joker AI's bombing skill on the server. CheckCastBombing stores a target and starts a
 * repeating CheckBombing poll. The poll stops itself when the joker dies, changes skill slot or
 * patrols. Otherwise it rolls a chance to enter Cast, stop the nav agent, fire the IsBombing
 * trigger and fix a hit point, sometimes ahead of the target. CastBombing then plays the sound on
 * every instance and, on the server only, spawns a BallBombing aimed at that point and returns the
 * joker to Attack, while skillTimer keeps bombingInterval between casts.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AIJokerBombing : NetworkBehaviour {
	public AudioClip bombingSound;
	public GameObject bombingInstance;

	public float bombingHeight;
	public float checkSkillInterval;
	public float bombingMaxDistance; 
	public float bombingInterval;

	public int castSkillProbability;
	public int predictBombingProbability;
	public int predictBombingMaxOffset;
	public int predictBombingMinOffset;

	// Components
	AudioSource audioSource;
	NetworkAnimator networkAnimator;
	AIMotion aiMotion;
	AIEffect aiEffect;
	AISkill aiSkill;

	// Global variables
	Vector3 bombingHitPosition;
	float skillTimer;
	GameObject targetSpot;

	public override void PreStartClient() {
		// Get components
		audioSource = GetComponent<AudioSource>();
		networkAnimator = GetComponent<NetworkAnimator>();
		aiMotion = GetComponent<AIMotion>();
		aiEffect = GetComponent<AIEffect>();
		aiSkill = GetComponent<AISkill>();

		// Algorithm
		bombingHitPosition = Vector3.zero;
		// Starting at the full interval lets the first cast pass the timer check without waiting a
		// whole bombingInterval.
		skillTimer = bombingInterval;
	}

	[ServerCallback]
	void Update() {
		if (!NetworkServer.active) {
			return;
		}
		
		// Algorithm
		skillTimer += Time.deltaTime;
	}

	void CastBombing() {
		networkAnimator.animator.ResetTrigger("IsBombing");
		
		// Audio section
		audioSource.clip = bombingSound;
		audioSource.Play();

		// The trigger reset and audio above run on every instance; only the server spawns the
		// projectile and changes behavior.
		if (!isServer) {
			return;
		}

		// Algorithm
		CastBombingDamage();
		aiMotion.SetAIBehavior(AIBehavior.Attack);
	}

	void CastBombingDamage() {
		// Initialize
		Vector3 instancePosition = new Vector3(transform.position.x,
		                                       bombingHeight, 
		                                       transform.position.z);
		Vector3 bombingDirection = bombingHitPosition - instancePosition;		
		GameObject ballBombing = Instantiate(bombingInstance, 
		                                     instancePosition, 
		                                     Quaternion.LookRotation(bombingDirection)) as GameObject;
		BallBombing ballBombingScript = ballBombing.GetComponent<BallBombing>();
		// The direction is stored before Spawn, so BallBombing's SyncVar carries it to clients
		// with the new object.
		ballBombingScript.SetOwner(transform.name, bombingDirection);
		NetworkServer.Spawn(ballBombing);
	}

	public void CheckCastBombing(GameObject spotGO) {		
		targetSpot = spotGO;
		// The guard keeps repeated calls from stacking several polls; later calls only replace the
		// target.
		if (!IsInvoking("CheckBombing")) {
			InvokeRepeating("CheckBombing", checkSkillInterval, checkSkillInterval);
		}
	}

	void CheckBombing() {
		// Check whether the AI Joker is dead, and the back skill
		if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != 2 ||
		    aiMotion.GetAIBehavior() == AIBehavior.Patrol) {
			if (IsInvoking("CheckBombing")) {
		    	CancelInvoke("CheckBombing");
			}
		    return;
		}

		// Check whether the AI Joker is casting
		if (aiMotion.GetAIBehavior() == AIBehavior.Cast || aiMotion.GetAIBehavior() == AIBehavior.Flee ||
		    skillTimer < bombingInterval || aiEffect.CheckTremble() || aiEffect.CheckStun() || 
			Random.Range(0, 10) >= castSkillProbability) {
		    // Random.Range(0, 10) yields 0 to 9, so a castSkillProbability of 3 lets about 30% of
		    // ticks through; any failed check just waits for the next tick.
		    return;
		}
		
		// Check whether the target is in range
		if ((targetSpot.transform.position - transform.position).sqrMagnitude < bombingMaxDistance * bombingMaxDistance) {			
			// Change the behavior
			skillTimer = 0;
			aiMotion.StopNavMeshAgent();
			aiMotion.SetAIBehavior(AIBehavior.Cast);
			networkAnimator.SetTrigger("IsBombing");

			// Check whether to predict direction
			if (Random.Range(0, 10) >= predictBombingProbability) {
				// Rolls at or above predictBombingProbability aim straight at the target, so a
				// value of 4 predicts about 40% of casts.
				bombingHitPosition = targetSpot.transform.position;
			} else {
				// Integer Range excludes its max, hence the +1: with min 2, max 4 and a target at
				// (10,0,5) facing +z, the hit point lands at z 7, 8 or 9.
				Vector3 offset = targetSpot.transform.forward * Random.Range(predictBombingMinOffset, predictBombingMaxOffset + 1);
				bombingHitPosition = targetSpot.transform.position + offset;
			}
		}
	}
}
