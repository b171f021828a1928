/*
 * Drives an AI character's attacks on the server. SetSpot moves it from Patrol to Attack when a
 * seen target is alive and not cloaked; a Monster-tagged target must also pass a random roll and
 * must not be an ignored summon. While it is attacking, Update chases the target and falls back to
 * Patrol once the target dies, disappears or cloaks. SetAttack starts a repeating CheckAim raycast
 * that sets isTargetLocked, and a lock stops movement and fires the attack trigger. BounceAttack
 * plays the attack sound and, on the server only, spawns a networked bounce ball. SetFleeBegin and
 * SetFleeOver switch between Attack and Flee for the current target.
 */
using UnityEngine;
using UnityEngine.Networking;
public class AIJokerAttack : NetworkBehaviour
{
	public AudioClip jokerAttackSound;
	public GameObject bounceBall;
	public Transform shootPoint;
	public float aimCheckRange;
	public float aimCheckInterval;
	public float aimOffset;
	/// <summary>
	/// Compared with Random.Range(0, 10), which returns 0 to 9, so a Monster target is accepted
	/// only when the roll is below this value: 3 gives a 3-in-10 chance, 0 never accepts, and 10 or
	/// more always accepts unless the summon is ignored.
	/// </summary>
	public int monsterSpotProbability;
	
	AudioSource audioSource;
	NetworkAnimator networkAnimator;
	NavMeshAgent navMeshAgent;
	AIMotion aiMotion;
	AIEffect aiEffect;
	AISkill aiSkill;
	AIJokerDuplicate aiJokerDuplicate;
	AIJokerTeleport aiJokerTeleport;
	AIJokerBombing aiJokerBombing;
	/// <summary>
	/// Written only by CheckAim: true means the last aim ray hit playerSpot before anything else,
	/// and while it is true Update keeps the agent stopped.
	/// </summary>
	bool isTargetLocked;

	/// <summary>
	/// The current target and components cached from it in SetSpot, so the per-frame checks avoid
	/// repeated GetComponent calls; each cached component is null when the target lacks it.
	/// </summary>
	GameObject playerSpot;
	PlayerEffect playerSpotEffect;
	AIEffect aiSpotEffect;
	AssassinCloak assassinCloak;
	AIAssassinCloak aiAssassinCloak;

	/* Unity Function */
	public override void PreStartClient ()
	{
		audioSource = GetComponent<AudioSource> ();
		networkAnimator = GetComponent<NetworkAnimator> ();
		navMeshAgent = GetComponent<NavMeshAgent> ();
		aiMotion = GetComponent<AIMotion> ();
		aiEffect = GetComponent<AIEffect> ();
		aiSkill = GetComponent<AISkill> ();
		aiJokerDuplicate = GetComponent<AIJokerDuplicate> ();
		aiJokerTeleport = GetComponent<AIJokerTeleport> ();
		aiJokerBombing = GetComponent<AIJokerBombing> ();
		isTargetLocked = false;
	}

	[ServerCallback]
	void Update ()
	{
		if (NetworkServer.active == false) {
			return;
		}

		// Keeps AIMotion's attack-motion flag in step with whether base animator layer 0 is in the
		// Attack state.
		aiMotion.SetMotionAttack (CheckCurrentAnimatorState ("Attack"));
		
		// Re-evaluated every frame: movement pauses while locked on, casting, or playing Duplicate
		// or Bombing, and resumes as soon as none of these holds.
		if (isTargetLocked == true || aiMotion.GetAIBehavior () == AIBehavior.Cast || CheckCurrentAnimatorState ("Duplicate") == true || CheckCurrentAnimatorState ("Bombing") == true) {
			aiMotion.StopNavMeshAgent ();
		} else {
			aiMotion.ResumeNavMeshAgent ();
		}

		// Target checks run only in Attack or Flee. In Flee no destination is set, so only the
		// fall-back-to-Patrol branches apply.
		if (aiMotion.GetAIBehavior () != AIBehavior.Attack && aiMotion.GetAIBehavior () != AIBehavior.Flee) {
			return;
		}

		// The branches run in order, and the null check on playerSpot comes before the last
		// branch, which dereferences it.
		if (aiEffect.CheckDead () == true) {
			aiMotion.SetAIBehavior (AIBehavior.Patrol);
		} else if (playerSpotEffect != null && playerSpotEffect.CheckDead () == true) {
			aiMotion.SetAIBehavior (AIBehavior.Patrol);
		} else if (aiSpotEffect != null && aiSpotEffect.CheckDead () == true) {
			aiMotion.SetAIBehavior (AIBehavior.Patrol);
		} else if (playerSpot == null || (playerSpot != null && playerSpot.CompareTag ("Monster") && CheckSummonsIgnore () == true)) {
			aiMotion.SetAIBehavior (AIBehavior.Patrol);
		} else if ((assassinCloak != null && assassinCloak.CheckCloaking () == true) || (aiAssassinCloak != null && aiAssassinCloak.CheckCloaking () == true)) {
			aiMotion.SetAIBehavior (AIBehavior.Patrol);
		} else if (aiMotion.GetAIBehavior () == AIBehavior.Attack) {
			navMeshAgent.SetDestination (playerSpot.transform.position);
		}
	}

	void OnTriggerStay (Collider other)
	{
	}

	/* User Function */
	public void SetSpot (GameObject spotGO)
	{
		// Only a patrolling AI takes a new target, so an attacking AI keeps its target until
		// Update sends it back to Patrol.
		if (aiMotion.GetAIBehavior () != AIBehavior.Patrol) {
			return;
		}

		// Components are fetched again only when the target object changes.
		if (playerSpot != spotGO) {
			playerSpot = spotGO;
			playerSpotEffect = spotGO.GetComponent<PlayerEffect> ();
			aiSpotEffect = spotGO.GetComponent<AIEffect> ();
			assassinCloak = spotGO.GetComponent<AssassinCloak> ();
			aiAssassinCloak = spotGO.GetComponent<AIAssassinCloak> ();
		}

		if (playerSpotEffect != null && playerSpotEffect.CheckDead () == true) {
			return;
		} else if (aiSpotEffect != null && aiSpotEffect.CheckDead() == true) {
			return;
		} 

		if (playerSpot != null && playerSpot.CompareTag ("Monster")) {
			if (Random.Range (0, 10) >= monsterSpotProbability || CheckSummonsIgnore () == true) {
				return;
			}
		}
	
		if ((assassinCloak != null && assassinCloak.CheckCloaking () == true) || (aiAssassinCloak != null && aiAssassinCloak.CheckCloaking () == true)) {
			return;
		}

		/* Behavior Change */
		aiMotion.SetAIBehavior (AIBehavior.Attack);

		// Skills are cast only at Player-tagged targets. The slot from AISkill picks the skill,
		// and any slot other than 0, 1 or 2 casts nothing.
		if (playerSpot.CompareTag ("Player")) {
			int slot = aiSkill.GetSkillSlot ();
			if (slot == 0) {
				aiJokerDuplicate.CheckCastDuplicate (playerSpot);
			} else if (slot == 1) {
				aiJokerTeleport.CheckCastTeleport ();
			} else if (slot == 2) {
				aiJokerBombing.CheckCastBombing (playerSpot);
			}
		}
	}

	public void SetAttack (GameObject attackGO)
	{
		// Outside Attack, duplicate turning is switched off and nothing else runs.
		if (aiMotion.GetAIBehavior () != AIBehavior.Attack) {
			aiJokerDuplicate.CheckDuplicateTurning (false);
			return;
		}
		aiJokerDuplicate.CheckDuplicateTurning (true);

		if (attackGO == playerSpot) {
			/* Aim Check */
			if (IsInvoking ("CheckAim") == false) {
				InvokeRepeating ("CheckAim", 0, aimCheckInterval);
			}

			if (isTargetLocked == true) {
				// Attacks start only from Idle or Move, so the trigger is not fired again
				// mid-attack. Stun blocks the attack completely, while cramp only stops the turn
				// toward the target.
				if (CheckCurrentAnimatorState ("Idle") == true || CheckCurrentAnimatorState ("Move") == true) {
					if (aiEffect.CheckStun () == false) {
						Vector3 dir = playerSpot.transform.position - transform.position;
						if (aiEffect.CheckCramp () == false) {
							transform.rotation = Quaternion.LookRotation (dir);
						}
						Animating ();
						aiMotion.SetMotionAttack (true);
						aiJokerDuplicate.CheckDuplicateAttack (true);
					}
				}
			}
		}
	}

	/* Local Function */
	bool CheckCurrentAnimatorState (string name)
	{
		return networkAnimator.animator.GetCurrentAnimatorStateInfo (0).IsName (name);
	}

	void BounceAttack ()
	{
		// Clears the trigger so a leftover trigger cannot replay the attack once the attack state
		// ends.
		networkAnimator.animator.ResetTrigger ("IsAttacking");

		/* Sound*/
		audioSource.clip = jokerAttackSound;
		audioSource.Play ();
		
		// The sound plays on every instance, but only the server creates the projectile.
		if (isServer == false) {
			return;
		}

		/* Server Function */
		BounceAttackDamage ();
	}

	void BounceAttackDamage ()
	{
		/* Create BounceBall */
		GameObject bounceObject = Instantiate (bounceBall, shootPoint.position, shootPoint.rotation) as GameObject;
		BounceBall bounceBallScript = bounceObject.GetComponent<BounceBall> ();
		// Stamps this object's name as the ball's owner before the ball is spawned.
		bounceBallScript.SetBounceBallOwner (transform.name);
		NetworkServer.Spawn (bounceObject);
	}

	void Animating ()
	{
		networkAnimator.SetTrigger ("IsAttacking");
	}

	/// <summary>
	/// The ray starts aimOffset along the direction to the target, raised to shoot-point height.
	/// For example, with the target 10 units east and aimOffset 1, it starts 1 unit east at that
	/// height and points at the target.
	/// </summary>
	void CheckAim ()
	{
		if (aiMotion.GetAIBehavior () != AIBehavior.Attack) {
			isTargetLocked = false;
			if (IsInvoking ("CheckAim") == true) {
				CancelInvoke ("CheckAim");
			}
			return;
		}
		
		Vector3 dir = playerSpot.transform.position - transform.position;
		Vector3 addDir = dir.normalized * aimOffset;	
		Vector3 aimPos = transform.position + addDir;
		// Matching the shoot point's height makes the check follow the projectile's path rather
		// than the character's base.
		aimPos.y = shootPoint.position.y;
		bool isInSight = false;
		Ray aimCheckRay = new Ray (aimPos, dir);
		RaycastHit aimCheckHit;
		// A collider closer than the target, or a target beyond aimCheckRange, leaves the lock
		// false.
		if (Physics.Raycast (aimCheckRay, out aimCheckHit, aimCheckRange)) {
			if (playerSpot != null && aimCheckHit.collider.gameObject == playerSpot) {
				isInSight = true;
			}
		}
		isTargetLocked = isInSight;
	}

	/* Skill */
	public void SetFleeBegin (GameObject gameObj)
	{
		// Only an attacking AI hands off to AIMotion.SetMotionFlee, and only for its current
		// target.
		if (aiMotion.GetAIBehavior () != AIBehavior.Attack) {
			return;
		}

		if (gameObj == playerSpot) {
			aiMotion.SetMotionFlee ();
		}
	}

	public void SetFleeOver (GameObject gameObj)
	{
		// Returns to Attack only from Flee and only for the current target.
		if (aiMotion.GetAIBehavior () != AIBehavior.Flee) {
			return;
		}
			
		if (gameObj == playerSpot) {  
			aiMotion.SetAIBehavior (AIBehavior.Attack);
		}
	}

	/// <summary>
	/// Expects playerSpot to be non-null. The first summon component found, in the order listed,
	/// decides: the target is ignored when that summon has expired or its owner equals this
	/// object's name, and an object with none of these components is never ignored.
	/// </summary>
	bool CheckSummonsIgnore ()
	{
		bool isIgnore = false;

		QuakeTotem quakeTotem = playerSpot.GetComponent<QuakeTotem> ();
		FireTotem fireTotem = playerSpot.GetComponent<FireTotem> ();
		ShockTotem shockTotem = playerSpot.GetComponent<ShockTotem> ();
		JokerDuplication jokerDuplication = playerSpot.GetComponent<JokerDuplication> ();
		PlantGuard plantGuard = playerSpot.GetComponent<PlantGuard> ();
		WolfGuard wolfGuard = playerSpot.GetComponent<WolfGuard> ();
		BearGuard bearGuard = playerSpot.GetComponent<BearGuard> ();
		if (quakeTotem != null) {
			isIgnore = (quakeTotem.GetExpired () == true || quakeTotem.GetOwner () == gameObject.name) ? true : false;
		} else if (fireTotem != null) {
			isIgnore = (fireTotem.GetExpired () == true || fireTotem.GetOwner () == gameObject.name) ? true : false;
		} else if (shockTotem != null) {
			isIgnore = (shockTotem.GetExpired () == true || shockTotem.GetOwner () == gameObject.name) ? true : false;
		} else if (jokerDuplication != null) {
			isIgnore = (jokerDuplication.GetExpired () == true || jokerDuplication.GetOwner () == gameObject.name) ? true : false;
		} else if (plantGuard != null) {
			isIgnore = (plantGuard.GetExpired () == true || plantGuard.GetOwner () == gameObject.name) ? true : false;
		} else if (wolfGuard != null) {
			isIgnore = (wolfGuard.GetExpired () == true || wolfGuard.GetOwner () == gameObject.name) ? true : false;
		} else if (bearGuard != null) {
			isIgnore = (bearGuard.GetExpired () == true || bearGuard.GetOwner () == gameObject.name) ? true : false;
		}

		return isIgnore;
	}
}
