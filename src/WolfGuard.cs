/*
 * A summoned guard that chases and bites targets on the server for the object named by owner.
 * Trigger children call SetSpot to choose a target and SetAttack to start a repeating CheckLock
 * and the bite animation. WolfGuardHit deals cone-shaped area damage. CheckWolfGuardAttack pulls
 * the guard back to the owner when its target strays too far from the owner, and Update also falls
 * back to the owner when a target dies. An expire count, reduced by the lifetime timer or by
 * SetExpired, ends the guard: an RPC disables physics and navigation, plays the die sound and
 * destroys the object.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
public class WolfGuard : NetworkBehaviour
{
	public AudioClip wolfGuardAttackSound;
	public AudioClip wolfGuardDieSound;

	public float lifeTime;
	public float destroyDelay;
	public float lockCheckInterval;
	public float attackCheckInterval;
	public float attackMaxDistance;
    public float attackRadius;
    public float attackAngle;
	public int attackDamage;

	AudioSource audioSource;
	NetworkAnimator networkAnimator;
	NavMeshAgent navMeshAgent;
	string owner;
	/// <summary>
	/// The agent's starting speed. SetMotionAttack swaps between this value and 1.0 while
	/// attacking.
	/// </summary>
	float defaultSpeed;
	/// <summary>
	/// Starts at 1, so one SetExpired(1) expires the guard. A value of zero or less stops
	/// targeting, biting and further expiry.
	/// </summary>
	int expireCount;
	bool isNavMeshAgentStoped;
	bool isTargetLocked;
	/// <summary>
	/// Set when CheckWolfGuardAttack recalls the guard to its owner, and it blocks SetSpot from
	/// leaving the owner. The next check finds the owner as target, clears the flag and cancels
	/// itself.
	/// </summary>
	bool isOutOfAttack;

	GameObject playerSpot;
	PlayerEffect playerSpotEffect;
	AIEffect aiSpotEffect;

	/* Unity Function */
	public override void PreStartClient ()
	{
		audioSource = GetComponent<AudioSource> ();
		networkAnimator = GetComponent<NetworkAnimator> ();
		navMeshAgent = GetComponent<NavMeshAgent> ();
		defaultSpeed = navMeshAgent.speed;
		expireCount = 1;
		isNavMeshAgentStoped = false;
		isTargetLocked = false;
		isOutOfAttack = false;

		// The lifetime timer runs only on the server, and the expiry RPC cancels it.
		if (isServer == true) { 
			Invoke ("WolfGuardLifeOut", lifeTime);
		}
	}

	[ServerCallback]
	void Update ()
	{
		if (NetworkServer.active == false) {
			return;
		}

		SetMotionAttack (CheckCurrentAnimatorState ("Attack"));

		if (isTargetLocked == true) {
			StopNavMeshAgent ();
		} else {
			ResumeNavMeshAgent ();
		}

		// An expired guard still stops or resumes its agent, but it sets no destinations and no
		// moving animation.
		if (expireCount <= 0) {
			return;
		}

		// When a non-owner target is dead, the guard switches to its owner found by name. If the
		// owner cannot be found, the dead target stays and no destination is set this frame.
		if (playerSpotEffect != null && playerSpotEffect.CheckDead () == true) {
			if (playerSpot != null && playerSpot.name != owner) {
				GameObject spotGO = GameObject.Find (owner);
				if (spotGO != null) {
					playerSpot = spotGO;
					playerSpotEffect = spotGO.GetComponent<PlayerEffect> ();
					aiSpotEffect = spotGO.GetComponent<AIEffect> ();
				}
			}
		} else if (aiSpotEffect != null && aiSpotEffect.CheckDead () == true) {
			if (playerSpot != null && playerSpot.name != owner) {
				GameObject spotGO = GameObject.Find (owner);
				if (spotGO != null) {
					playerSpot = spotGO;
					playerSpotEffect = spotGO.GetComponent<PlayerEffect> ();
					aiSpotEffect = spotGO.GetComponent<AIEffect> ();
				}
			}
		} else if (playerSpot != null) {
			navMeshAgent.SetDestination (playerSpot.transform.position);
		}

		// For example, with remainingDistance 3, stoppingDistance 1.5 and the agent not stopped,
		// isMove is true. Any stopped agent shows as not moving.
		bool isMove = navMeshAgent.remainingDistance > navMeshAgent.stoppingDistance && isNavMeshAgentStoped == false;
		Animating (isMove);
	}

	void OnTriggerStay (Collider other)
	{
	}

	/* User Function */
	public void SetSpot (GameObject spotGO)
	{
		// Targets whose animator controller is named "Werewolf" are skipped, and the object must
		// have an Animator with a controller.
		if (CheckWolfGuardTarget (spotGO) == false) {
			return;
		}

		PlayerEffect spotEffect = spotGO.GetComponent<PlayerEffect> ();
		AIEffect aSpotEffect = spotGO.GetComponent<AIEffect> ();
		if (spotEffect != null && spotEffect.CheckDead () == true) {
			return;
		} else if (aSpotEffect != null && aSpotEffect.CheckDead () == true) {
			return;
		}

		// The first target is taken when there is none. The guard leaves its owner for a new
		// target only if it has not just been recalled, and then the owner-distance check starts.
		// Otherwise a current non-owner target is kept.
		if (playerSpot != spotGO) {
			if (playerSpot == null) {
				playerSpot = spotGO;
				playerSpotEffect = spotEffect;
				aiSpotEffect = aSpotEffect;
			} else if (playerSpot.name == owner && isOutOfAttack == false) {
				playerSpot = spotGO;
				playerSpotEffect = spotEffect;
				aiSpotEffect = aSpotEffect;

				/* Wolf Guard Check Attack */
				if (IsInvoking ("CheckWolfGuardAttack") == false) {
					InvokeRepeating ("CheckWolfGuardAttack", 0, attackCheckInterval);
				}
			}
		}
	}

	public void SetAttack (GameObject attackGO)
	{
		// The guard never attacks its owner.
		if (attackGO.name == owner) {
			return;
		}
		if (CheckWolfGuardTarget (attackGO) == false) {
			return;
		}

		// Only the current target can be bitten. CheckLock is started once and cancels itself when
		// the target is out of range.
		if (attackGO == playerSpot) {
			/* Wolf Guard Lock Check */
			if (IsInvoking ("CheckLock") == false) {
				InvokeRepeating ("CheckLock", 0, lockCheckInterval);
			}

			// The bite starts only from Idle or Move, which keeps it from firing again during an
			// attack.
			if (CheckCurrentAnimatorState ("Idle") == true || CheckCurrentAnimatorState ("Move") == true) {
				Vector3 dir = attackGO.transform.position - transform.position;
				transform.rotation = Quaternion.LookRotation (dir);
				AnimatingAttack ();
				SetMotionAttack (true);
			}
		}
	}

	public void SetOwner (string name)
	{
		owner = name;
	}

	public string GetOwner ()
	{
		return owner;
	}

	/// <summary>
	/// The expiry RPC and die animation fire only on the call that brings the count from above zero
	/// to zero or below; for example, 1 minus 1 gives 0. Later calls do nothing.
	/// </summary>
	public void SetExpired (int count)
	{
		if (expireCount <= 0) {
			return;
		}

		expireCount -= count;
		if (expireCount <= 0) { 
			/* Server Function */
			RpcWolfGuardExpired ();	

			/* Animator */
			AnimatingDie ();
		}
	}

	public bool GetExpired ()
	{
		return (expireCount <= 0 ? true : false);
	}

	/* Server to Client RPC */
	[ClientRpc]
	void RpcWolfGuardExpired ()
	{
		GetComponent<CapsuleCollider> ().enabled = false;
		GetComponent<Rigidbody> ().detectCollisions = false;
		GetComponent<Rigidbody> ().isKinematic = true;
		// The agent is stopped before it is disabled because StopNavMeshAgent does nothing on a
		// disabled agent.
		StopNavMeshAgent ();
		GetComponent<NavMeshAgent> ().enabled = false;
		
		if (IsInvoking ("DieSound") == true) {
			CancelInvoke ("DieSound");
		}
		// Any pending die sound is cancelled first, so the sound plays once, 0.1 seconds later.
		Invoke ("DieSound", 0.1f);
		if (IsInvoking ("WolfGuardLifeOut") == true) {
			CancelInvoke ("WolfGuardLifeOut");
		}
		Destroy (this.gameObject, destroyDelay);
	}

	void DieSound ()
	{
		audioSource.clip = wolfGuardDieSound;
		audioSource.Play ();
	}

	void WolfGuardHit ()
	{
		networkAnimator.animator.ResetTrigger ("IsAttacking");

		// An expired guard neither bites nor plays the attack sound.
		if (expireCount <= 0) {
			return;
		}

		/* Sound */
		audioSource.clip = wolfGuardAttackSound;
		audioSource.Play ();
		
		if (isServer == false) {
			return;
		}

		/* Server Function */
		Collider[] cols = Physics.OverlapSphere (this.transform.position, attackRadius);
		for (int i = 0; i < cols.Length; i++) {
			if (cols [i].gameObject != this.gameObject && cols [i].gameObject.name != owner) {
                Vector3 dir = cols[i].transform.position - transform.position;
                if (Vector3.Angle(transform.forward, dir) < attackAngle / 2f) {
                	if (cols [i].CompareTag ("Player")) {
						GargoyleCure gargoyleCure = cols[i].GetComponent<GargoyleCure>();
						AIGargoyleCure aiGargoyleCure = cols[i].GetComponent<AIGargoyleCure>();
	                    if (gargoyleCure != null && gargoyleCure.CheckCure() == true) {
	                        continue;
	                    } else if (aiGargoyleCure != null && aiGargoyleCure.CheckCure() == true) {
	                        continue;
	                    }
						
	                    PlayerHealth mHealth = cols[i].GetComponent<PlayerHealth>();
						AIHealth aHealth = cols[i].GetComponent<AIHealth>();
						
						/* Damage */
						int damage = attackDamage;
						GargoyleEvolve gEvolve = cols[i].GetComponent<GargoyleEvolve>();	
						AIGargoyleEvolve aiGEvolve = cols[i].GetComponent<AIGargoyleEvolve>();
						if (gEvolve != null) {
							damage = gEvolve.CheckGetEvolveDamage(true, damage);
						} else if (aiGEvolve != null) {
							damage = aiGEvolve.CheckGetEvolveDamage(true, damage);
						}

						if (mHealth != null && mHealth.TakeDamage (damage) == true) {
							CheckAddKill ();	
						} else if (aHealth != null && aHealth.TakeDamage (damage) == true) {
							CheckAddKill ();	
						}
						
						// Clients look up the target by name, so the hit sound relies on names
						// being the same on every peer.
						RpcWolfGuardHit (cols [i].name);
	                }
                }
			}
		}
	}

	[ClientRpc]
	void RpcWolfGuardHit (string name)
	{
		// A name that matches no object on this client plays no sound.
		GameObject spotGO = GameObject.Find (name);
		if (spotGO == null) {
			return;
		}

		PlayerHealth mHealth = spotGO.GetComponent<PlayerHealth>();
		AIHealth aHealth = spotGO.GetComponent<AIHealth>();
		if (mHealth != null) {
			mHealth.PlayHitSound();
		} else if (aHealth != null) {
			aHealth.PlayHitSound();
		}
	}

	/* Local Function */
	void CheckLock ()
	{
		// Locked while the target is closer than attackRadius, compared squared: with radius 2 and
		// the target 1.5 away, 2.25 < 4 locks. Otherwise the lock clears and the check cancels
		// until SetAttack restarts it.
		if (playerSpot == null) {
			isTargetLocked = false;
			if (IsInvoking ("CheckLock") == true) {
				CancelInvoke ("CheckLock");
			}
			return;
		}

		float dis = (playerSpot.transform.position - transform.position).sqrMagnitude;
		if (dis < attackRadius * attackRadius) {
			isTargetLocked = true;
		} else {
			isTargetLocked = false;
			if (IsInvoking ("CheckLock") == true) {
				CancelInvoke ("CheckLock");
			}
		}
	}

	void CheckAddKill ()
	{
		// The owner is found by name, and the kill goes to PlayerScore when present, otherwise to
		// AIScore.
		if (owner != string.Empty) {
			GameObject go = GameObject.Find (owner);
			if (go == null) {
				return;
			}
			PlayerScore pScore = go.GetComponent<PlayerScore> ();
			AIScore aiScore = go.GetComponent<AIScore> ();
			if (pScore != null) {
				pScore.AddKill ();
			} else {
				aiScore.AddKill ();
			}
		}
	}

	public void SetUniqueName (string name)
	{
		// Sets the name on every client so name-based lookups such as GameObject.Find match across
		// peers.
		RpcSetUniqueName (name);
	}

	/* Server to Client RPC */
	[ClientRpc]
	void RpcSetUniqueName (string name)
	{
		transform.name = name;
	}

	void SetMotionAttack (bool isAttack)
	{
		if (isAttack == true) {
			// Swaps only on an exact match, so a speed changed elsewhere stays as it is; for
			// example, a default of 3.5 becomes 1.0 while attacking and returns to 3.5 afterwards.
			if (navMeshAgent.speed == defaultSpeed) { 
				navMeshAgent.speed = 1.0f;
			}
		} else {
			if (navMeshAgent.speed == 1.0f) { 
				navMeshAgent.speed = defaultSpeed;
			}
		}
	}

	bool CheckCurrentAnimatorState (string name)
	{
		return networkAnimator.animator.GetCurrentAnimatorStateInfo (0).IsName (name);
	}

	void StopNavMeshAgent ()
	{
		// The flag, the enabled agent and the active object together keep Stop and Resume from
		// being called on an agent that is disabled or already in that state.
		if (isNavMeshAgentStoped == false && GetComponent<NavMeshAgent> ().enabled == true && gameObject.activeSelf == true) {
			navMeshAgent.Stop ();	
			isNavMeshAgentStoped = true;
		}
	}

	void ResumeNavMeshAgent ()
	{
		if (isNavMeshAgentStoped == true && GetComponent<NavMeshAgent> ().enabled == true && gameObject.activeSelf == true) {
			navMeshAgent.Resume ();	
			isNavMeshAgentStoped = false;
		}
	}

	/* Animating */
	void Animating (bool isMove)
	{
		networkAnimator.animator.SetBool ("IsMoving", isMove);
	}

	void AnimatingAttack ()
	{
		networkAnimator.SetTrigger ("IsAttacking");
	}

	void AnimatingDie ()
	{
		networkAnimator.SetTrigger ("IsDying");
	}


	/* Wolf Guard Life Out Check */
	void WolfGuardLifeOut ()
	{
		SetExpired (1);		
	}

	/// <summary>
	/// Distance is measured from the target to the owner, not to the guard. For example, with
	/// attackMaxDistance 10 and the target 12 from the owner, 144 &gt;= 100 recalls the guard. If
	/// the owner is not found, the guard keeps its target and checks again.
	/// </summary>
	void CheckWolfGuardAttack ()
	{
		if (playerSpot == null || playerSpot.name == owner) {
			isOutOfAttack = false;
			if (IsInvoking ("CheckWolfGuardAttack") == true) {
				CancelInvoke ("CheckWolfGuardAttack");
			}
			return;
		}
		
		GameObject go = GameObject.Find (owner);
		if (go == null) {
			return;
		}
		
		float attackDis = (playerSpot.transform.position - go.transform.position).sqrMagnitude;
		if (attackDis >= attackMaxDistance * attackMaxDistance) {
			isOutOfAttack = true;
			playerSpot = go;
			playerSpotEffect = go.GetComponent<PlayerEffect> ();
			aiSpotEffect = go.GetComponent<AIEffect> ();
		}
	}

	bool CheckWolfGuardTarget (GameObject go)
	{
		Animator mAnim = go.GetComponent<Animator> ();
		string name = mAnim.runtimeAnimatorController.name;
		if (name == "Werewolf") {
			return false;
		}
		
		return true;
	}
}
