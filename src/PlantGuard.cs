/*
 * Runs a summoned plant guard from the server. It chases the nearest live Player-tagged target its
 * child triggers report, holds still once that target is within attackRadius, and strikes targets
 * in a forward cone. Child triggers call SetSpot, SetAttack and SetIdle. Update steers the
 * NavMeshAgent and drives the moving flag, while a repeating CheckLock decides whether to hold
 * position. A lifetime timer or SetExpired spends its single point of life, and clients learn of
 * expiry, hits and names through ClientRpcs.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class PlantGuard : NetworkBehaviour
{
	public AudioClip plantGuardAttackSound;

	public AudioClip plantGuardDieSound;

	public float lifeTime;

	public float destroyDelay;

	public float lockCheckInterval;

	public float attackRadius;

	public float attackAngle;

	public int attackDamage;

	private AudioSource audioSource;

	private NetworkAnimator networkAnimator;

	private NavMeshAgent navMeshAgent;

	private string owner;

	private float defaultSpeed;

	private int expireCount;

	private bool isNavMeshAgentStoped;

	private bool isTargetLocked;

	private GameObject playerSpot;

	private PlayerEffect playerSpotEffect;

	private AIEffect aiSpotEffect;

	public override void PreStartClient()
	{
		audioSource = GetComponent<AudioSource>();
		networkAnimator = GetComponent<NetworkAnimator>();
		navMeshAgent = GetComponent<NavMeshAgent>();
		defaultSpeed = navMeshAgent.speed;
		// A single SetExpired(1), whether from the lifetime timer or elsewhere, ends the guard.
		expireCount = 1;
		isNavMeshAgentStoped = false;
		isTargetLocked = false;
		// Only the server schedules expiry; clients follow through RpcPlantGuardExpired.
		if (isServer)
		{
			Invoke("PlantGuardLifeOut", lifeTime);
		}
	}

	[ServerCallback]
	private void Update()
	{
		if (!NetworkServer.active)
		{
			return;
		}
		SetMotionAttack(CheckCurrentAnimatorState("Attack"));
		if (isTargetLocked)
		{
			StopNavMeshAgent();
		}
		else
		{
			ResumeNavMeshAgent();
		}
		// After expiry, speed and stop handling above still run, but chasing and the move
		// animation stop updating.
		if (expireCount <= 0)
		{
			return;
		}
		if (playerSpotEffect != null && playerSpotEffect.CheckDead())
		{
			playerSpot = null;
		}
		else if (aiSpotEffect != null && aiSpotEffect.CheckDead())
		{
			playerSpot = null;
		}
		else if (playerSpot != null)
		{
			navMeshAgent.SetDestination(playerSpot.transform.position);
		}
		// This counts as moving while farther than stoppingDistance and not stopped. For example,
		// 3 remaining with a stopping distance of 1 shows movement.
		bool isMove = navMeshAgent.remainingDistance > navMeshAgent.stoppingDistance && !isNavMeshAgentStoped;
		Animating(isMove);
	}

	private void OnTriggerStay(Collider other)
	{
	}

	public void SetSpot(GameObject spotGO)
	{
		// Skips the owner and dead targets. It switches only to a different, strictly closer
		// target by squared distance: a current target 5 away (25) loses to a new one 4 away (16).
		if (spotGO.name == owner)
		{
			return;
		}
		PlayerEffect spotEffect = spotGO.GetComponent<PlayerEffect>();
		AIEffect aSpotEffect = spotGO.GetComponent<AIEffect>();
		if (spotEffect != null && spotEffect.CheckDead())
		{
			return;
		}
		if (aSpotEffect != null && aSpotEffect.CheckDead())
		{
			return;
		}
		if (playerSpot != spotGO && (playerSpot == null || (spotGO.transform.position - transform.position).sqrMagnitude < (playerSpot.transform.position - transform.position).sqrMagnitude))
		{
			playerSpot = spotGO;
			playerSpotEffect = spotEffect;
			aiSpotEffect = aSpotEffect;
		}
	}

	public void SetAttack(GameObject attackGO)
	{
		if (attackGO.name == owner)
		{
			return;
		}
		if (attackGO == playerSpot)
		{
			// Starts the lock check once; CheckLock cancels itself when the target leaves range or
			// is cleared.
			if (!IsInvoking("CheckLock"))
			{
				InvokeRepeating("CheckLock", 0f, lockCheckInterval);
			}
			// An attack starts only from Idle or Move, so a running attack is not restarted; the
			// guard turns to face the target first.
			if (CheckCurrentAnimatorState("Idle") || CheckCurrentAnimatorState("Move"))
			{
				Vector3 dir = attackGO.transform.position - transform.position;
				transform.rotation = Quaternion.LookRotation(dir);
				AnimatingAttack();
				SetMotionAttack(true);
			}
		}
	}

	public void SetIdle(GameObject exitGO)
	{
		if (exitGO == playerSpot)
		{
			playerSpot = null;
		}
	}

	public void SetOwner(string name)
	{
		owner = name;
	}

	public string GetOwner()
	{
		return owner;
	}

	public void SetExpired(int count)
	{
		// Calls after expiry do nothing, so the death RPC and animation fire once.
		if (expireCount <= 0)
		{
			return;
		}
		expireCount -= count;
		if (expireCount <= 0)
		{
			RpcPlantGuardExpired();
			AnimatingDie();
		}
	}

	public bool GetExpired()
	{
		return expireCount <= 0;
	}

	[ClientRpc]
	private void RpcPlantGuardExpired()
	{
		GetComponent<CapsuleCollider>().enabled = false;
		GetComponent<Rigidbody>().detectCollisions = false;
		GetComponent<Rigidbody>().isKinematic = true;
		StopNavMeshAgent();
		GetComponent<NavMeshAgent>().enabled = false;
		if (IsInvoking("DieSound"))
		{
			CancelInvoke("DieSound");
		}
		Invoke("DieSound", 0.1f);
		if (IsInvoking("PlantGuardLifeOut"))
		{
			CancelInvoke("PlantGuardLifeOut");
		}
		Destroy(gameObject, destroyDelay);
	}

	private void DieSound()
	{
		audioSource.clip = plantGuardDieSound;
		audioSource.Play();
	}

	private void PlantGuardHit()
	{
		networkAnimator.animator.ResetTrigger("IsAttacking");
		if (expireCount <= 0)
		{
			return;
		}
		audioSource.clip = plantGuardAttackSound;
		audioSource.Play();
		// The sound plays on each copy running this, but only the server finds targets and applies
		// damage.
		if (!isServer)
		{
			return;
		}
		Collider[] cols = Physics.OverlapSphere(transform.position, attackRadius);
		for (int i = 0; i < cols.Length; i++)
		{
			if (cols[i].gameObject != gameObject && cols[i].gameObject.name != owner)
			{
				Vector3 dir = cols[i].transform.position - transform.position;
				// The cone is half of attackAngle either side of forward. With 90, a target 40
				// degrees off is hit and one 50 degrees off is not.
				if (Vector3.Angle(transform.forward, dir) < attackAngle / 2f && cols[i].CompareTag("Player"))
				{
					GargoyleCure gargoyleCure = cols[i].GetComponent<GargoyleCure>();
					AIGargoyleCure aiGargoyleCure = cols[i].GetComponent<AIGargoyleCure>();
					// Targets whose cure check is on take no damage.
					if ((gargoyleCure == null || !gargoyleCure.CheckCure()) && (aiGargoyleCure == null || !aiGargoyleCure.CheckCure()))
					{
						PlayerHealth mHealth = cols[i].GetComponent<PlayerHealth>();
						AIHealth aHealth = cols[i].GetComponent<AIHealth>();
						int damage = attackDamage;
						GargoyleEvolve gEvolve = cols[i].GetComponent<GargoyleEvolve>();
						AIGargoyleEvolve aiGEvolve = cols[i].GetComponent<AIGargoyleEvolve>();
						if (gEvolve != null)
						{
							damage = gEvolve.CheckGetEvolveDamage(true, attackDamage);
						}
						else if (aiGEvolve != null)
						{
							damage = aiGEvolve.CheckGetEvolveDamage(true, attackDamage);
						}
						// A true result from TakeDamage credits a kill to the owner.
						if (mHealth != null && mHealth.TakeDamage(damage))
						{
							CheckAddKill();
						}
						else if (aHealth != null && aHealth.TakeDamage(damage))
						{
							CheckAddKill();
						}
						// Clients get the target by name and resolve it with GameObject.Find to
						// play its hit sound.
						RpcPlantGuardHit(cols[i].name);
					}
				}
			}
		}
	}

	[ClientRpc]
	private void RpcPlantGuardHit(string name)
	{
		GameObject spotGO = GameObject.Find(name);
		if (spotGO == null)
		{
			return;
		}
		PlayerHealth mHealth = spotGO.GetComponent<PlayerHealth>();
		AIHealth aHealth = spotGO.GetComponent<AIHealth>();
		if (mHealth != null)
		{
			mHealth.PlayHitSound();
		}
		else if (aHealth != null)
		{
			aHealth.PlayHitSound();
		}
	}

	private void CheckLock()
	{
		if (playerSpot == null)
		{
			isTargetLocked = false;
			if (IsInvoking("CheckLock"))
			{
				CancelInvoke("CheckLock");
			}
			return;
		}
		// Squared distances: with attackRadius 2, a target 1.9 away (3.61 < 4) locks, while one
		// 2.1 away (4.41) unlocks and ends the checks.
		if ((playerSpot.transform.position - transform.position).sqrMagnitude < attackRadius * attackRadius)
		{
			isTargetLocked = true;
		}
		else
		{
			isTargetLocked = false;
			if (IsInvoking("CheckLock"))
			{
				CancelInvoke("CheckLock");
			}
		}
	}

	private void CheckAddKill()
	{
		// An owner that is gone gets no kill; one that is found must carry PlayerScore or AIScore.
		if (owner != string.Empty)
		{
			GameObject go = GameObject.Find(owner);
			if (go == null)
			{
				return;
			}
			PlayerScore pScore = go.GetComponent<PlayerScore>();
			AIScore aiScore = go.GetComponent<AIScore>();
			if (pScore != null)
			{
				pScore.AddKill();
			}
			else
			{
				aiScore.AddKill();
			}
		}
	}

	public void SetUniqueName(string name)
	{
		RpcSetUniqueName(name);
	}

	[ClientRpc]
	private void RpcSetUniqueName(string name)
	{
		transform.name = name;
	}

	/// <summary>
	/// Attack speed is a fixed 1, and speed is restored only from exactly 1, so a defaultSpeed of 1
	/// never changes.
	/// </summary>
	private void SetMotionAttack(bool isAttack)
	{
		if (isAttack)
		{
			if (navMeshAgent.speed == defaultSpeed)
			{
				navMeshAgent.speed = 1f;
			}
		}
		else if (navMeshAgent.speed == 1f)
		{
			navMeshAgent.speed = defaultSpeed;
		}
	}

	private bool CheckCurrentAnimatorState(string name)
	{
		return networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name);
	}

	private void StopNavMeshAgent()
	{
		// The flag keeps Stop and Resume from repeating each frame. The checks skip a disabled
		// agent, as after expiry.
		if (!isNavMeshAgentStoped && navMeshAgent.enabled && gameObject.activeSelf)
		{
			navMeshAgent.Stop();
			isNavMeshAgentStoped = true;
		}
	}

	private void ResumeNavMeshAgent()
	{
		if (isNavMeshAgentStoped && navMeshAgent.enabled && gameObject.activeSelf)
		{
			navMeshAgent.Resume();
			isNavMeshAgentStoped = false;
		}
	}

	private void Animating(bool isMove)
	{
		networkAnimator.animator.SetBool("IsMoving", isMove);
	}

	private void AnimatingAttack()
	{
		networkAnimator.SetTrigger("IsAttacking");
	}

	private void AnimatingDie()
	{
		networkAnimator.SetTrigger("IsDying");
	}

	private void PlantGuardLifeOut()
	{
		SetExpired(1);
	}
}
