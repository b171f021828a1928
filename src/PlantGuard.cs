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
		this.audioSource = base.GetComponent<AudioSource>();
		this.networkAnimator = base.GetComponent<NetworkAnimator>();
		this.navMeshAgent = base.GetComponent<NavMeshAgent>();
		this.defaultSpeed = this.navMeshAgent.speed;
		// One unit of life, so a single SetExpired(1) kills the guard. At zero or below it counts
		// as dead.
		this.expireCount = 1;
		this.isNavMeshAgentStoped = false;
		this.isTargetLocked = false;
		if (base.isServer)
		{
			// The lifetime timer runs only on the server; when it fires it expires the guard
			// through SetExpired.
			base.Invoke("PlantGuardLifeOut", this.lifeTime);
		}
	}

	[ServerCallback]
	private void Update()
	{
		if (!NetworkServer.active)
		{
			return;
		}
		// Slows the agent while the Attack state plays and restores it afterwards.
		this.SetMotionAttack(this.CheckCurrentAnimatorState("Attack"));
		if (this.isTargetLocked)
		{
			this.StopNavMeshAgent();
		}
		else
		{
			this.ResumeNavMeshAgent();
		}
		// A dead guard still gets its stop and speed updated above, but it no longer chases or
		// animates movement.
		if (this.expireCount <= 0)
		{
			return;
		}
		// A dead target is dropped; the agent keeps its last destination.
		if (this.playerSpotEffect != null && this.playerSpotEffect.CheckDead())
		{
			this.playerSpot = null;
		}
		else if (this.aiSpotEffect != null && this.aiSpotEffect.CheckDead())
		{
			this.playerSpot = null;
		}
		else if (this.playerSpot != null)
		{
			this.navMeshAgent.SetDestination(this.playerSpot.transform.position);
		}
		bool isMove = this.navMeshAgent.remainingDistance > this.navMeshAgent.stoppingDistance && !this.isNavMeshAgentStoped;
		this.Animating(isMove);
	}

	private void OnTriggerStay(Collider other)
	{
	}

	public void SetSpot(GameObject spotGO)
	{
		// The owner is recognised by GameObject name only, so the owner's name must stay unique.
		if (spotGO.name == this.owner)
		{
			return;
		}
		PlayerEffect component = spotGO.GetComponent<PlayerEffect>();
		AIEffect component2 = spotGO.GetComponent<AIEffect>();
		if (component != null && component.CheckDead())
		{
			return;
		}
		if (component2 != null && component2.CheckDead())
		{
			return;
		}
		// Switches only to a strictly closer target. Squared distances avoid a square root.
		if (this.playerSpot != spotGO && (this.playerSpot == null || (spotGO.transform.position - base.transform.position).sqrMagnitude < (this.playerSpot.transform.position - base.transform.position).sqrMagnitude))
		{
			this.playerSpot = spotGO;
			this.playerSpotEffect = component;
			this.aiSpotEffect = component2;
		}
	}

	public void SetAttack(GameObject attackGO)
	{
		if (attackGO.name == this.owner)
		{
			return;
		}
		// Only the current chase target is attacked. CheckLock polling is started once and cancels
		// itself.
		if (attackGO == this.playerSpot)
		{
			if (!base.IsInvoking("CheckLock"))
			{
				base.InvokeRepeating("CheckLock", 0f, this.lockCheckInterval);
			}
			// Attacks start only from Idle or Move, so a swing in progress is not restarted.
			if (this.CheckCurrentAnimatorState("Idle") || this.CheckCurrentAnimatorState("Move"))
			{
				Vector3 v = attackGO.transform.position - base.transform.position;
				base.transform.rotation = Quaternion.LookRotation(v);
				this.AnimatingAttack();
				this.SetMotionAttack(true);
			}
		}
	}

	public void SetIdle(GameObject exitGO)
	{
		if (exitGO == this.playerSpot)
		{
			this.playerSpot = null;
		}
	}

	public void SetOwner(string name)
	{
		this.owner = name;
	}

	public string GetOwner()
	{
		return this.owner;
	}

	public void SetExpired(int count)
	{
		// Further calls after death are ignored, so the death RPC and the Dying trigger fire only
		// once.
		if (this.expireCount <= 0)
		{
			return;
		}
		this.expireCount -= count;
		if (this.expireCount <= 0)
		{
			this.RpcPlantGuardExpired();
			this.AnimatingDie();
		}
	}

	public bool GetExpired()
	{
		return this.expireCount <= 0;
	}

	[ClientRpc]
	private void RpcPlantGuardExpired()
	{
		// Runs on every client, including the host. It turns off collision and navigation, plays
		// the death sound after 0.1 s, stops the lifetime timer so it cannot expire again, and
		// destroys the guard after destroyDelay.
		base.GetComponent<CapsuleCollider>().enabled = false;
		base.GetComponent<Rigidbody>().detectCollisions = false;
		base.GetComponent<Rigidbody>().isKinematic = true;
		this.StopNavMeshAgent();
		base.GetComponent<NavMeshAgent>().enabled = false;
		if (base.IsInvoking("DieSound"))
		{
			base.CancelInvoke("DieSound");
		}
		base.Invoke("DieSound", 0.1f);
		if (base.IsInvoking("PlantGuardLifeOut"))
		{
			base.CancelInvoke("PlantGuardLifeOut");
		}
		UnityEngine.Object.Destroy(base.gameObject, this.destroyDelay);
	}

	private void DieSound()
	{
		this.audioSource.clip = this.plantGuardDieSound;
		this.audioSource.Play();
	}

	/// <summary>
	/// Every instance plays the swing sound, but only the server applies damage.
	/// </summary>
	private void PlantGuardHit()
	{
		this.networkAnimator.animator.ResetTrigger("IsAttacking");
		if (this.expireCount <= 0)
		{
			return;
		}
		this.audioSource.clip = this.plantGuardAttackSound;
		this.audioSource.Play();
		if (!base.isServer)
		{
			return;
		}
		Collider[] array = Physics.OverlapSphere(base.transform.position, this.attackRadius);
		for (int i = 0; i < array.Length; i++)
		{
			if (!(array[i].gameObject == base.gameObject) && !(array[i].gameObject.name == this.owner))
			{
				Vector3 v = array[i].transform.position - base.transform.position;
				// Cone check: with attackAngle 90, targets within 45° either side of forward are
				// hit.
				if (Vector3.Angle(base.transform.forward, v) < this.attackAngle / 2f && array[i].CompareTag("Player"))
				{
					GargoyleCure component = array[i].GetComponent<GargoyleCure>();
					AIGargoyleCure component2 = array[i].GetComponent<AIGargoyleCure>();
					// A target is skipped when either cure component reports true.
					if ((!(component != null) || !component.CheckCure()) && (!(component2 != null) || !component2.CheckCure()))
					{
						PlayerHealth component3 = array[i].GetComponent<PlayerHealth>();
						AIHealth component4 = array[i].GetComponent<AIHealth>();
						int num = this.attackDamage;
						GargoyleEvolve component5 = array[i].GetComponent<GargoyleEvolve>();
						AIGargoyleEvolve component6 = array[i].GetComponent<AIGargoyleEvolve>();
						if (component5 != null)
						{
							num = component5.CheckGetEvolveDamage(true, this.attackDamage);
						}
						else if (component6 != null)
						{
							num = component6.CheckGetEvolveDamage(true, this.attackDamage);
						}
						// A TakeDamage result of true credits the kill to the owner.
						if (component3 != null && component3.TakeDamage(num))
						{
							this.CheckAddKill();
						}
						else if (component4 != null && component4.TakeDamage(num))
						{
							this.CheckAddKill();
						}
						// Clients locate the target by name, so names must match across peers.
						this.RpcPlantGuardHit(array[i].name);
					}
				}
			}
		}
	}

	[ClientRpc]
	private void RpcPlantGuardHit(string name)
	{
		GameObject gameObject = GameObject.Find(name);
		if (gameObject == null)
		{
			return;
		}
		PlayerHealth component = gameObject.GetComponent<PlayerHealth>();
		AIHealth component2 = gameObject.GetComponent<AIHealth>();
		if (component != null)
		{
			component.PlayHitSound();
		}
		else if (component2 != null)
		{
			component2.PlayHitSound();
		}
	}

	private void CheckLock()
	{
		if (this.playerSpot == null)
		{
			this.isTargetLocked = false;
			if (base.IsInvoking("CheckLock"))
			{
				base.CancelInvoke("CheckLock");
			}
			return;
		}
		// Inside attackRadius the guard locks in place; outside it unlocks and stops polling.
		if ((this.playerSpot.transform.position - base.transform.position).sqrMagnitude < this.attackRadius * this.attackRadius)
		{
			this.isTargetLocked = true;
		}
		else
		{
			this.isTargetLocked = false;
			if (base.IsInvoking("CheckLock"))
			{
				base.CancelInvoke("CheckLock");
			}
		}
	}

	private void CheckAddKill()
	{
		// An owner that is gone gets no kill; one that is found must carry PlayerScore or AIScore.
		if (this.owner != string.Empty)
		{
			GameObject gameObject = GameObject.Find(this.owner);
			if (gameObject == null)
			{
				return;
			}
			PlayerScore component = gameObject.GetComponent<PlayerScore>();
			AIScore component2 = gameObject.GetComponent<AIScore>();
			if (component != null)
			{
				component.AddKill();
			}
			else
			{
				component2.AddKill();
			}
		}
	}

	public void SetUniqueName(string name)
	{
		this.RpcSetUniqueName(name);
	}

	[ClientRpc]
	private void RpcSetUniqueName(string name)
	{
		base.transform.name = name;
	}

	private void SetMotionAttack(bool isAttack)
	{
		if (isAttack)
		{
			// A speed of 1 marks the slowed state, so only the default speed is swapped out and
			// restored.
			if (this.navMeshAgent.speed == this.defaultSpeed)
			{
				this.navMeshAgent.speed = 1f;
			}
		}
		else if (this.navMeshAgent.speed == 1f)
		{
			this.navMeshAgent.speed = this.defaultSpeed;
		}
	}

	private bool CheckCurrentAnimatorState(string name)
	{
		// Only animator layer 0 is checked.
		return this.networkAnimator.animator.GetCurrentAnimatorStateInfo(0).IsName(name);
	}

	private void StopNavMeshAgent()
	{
		// The flag stops Stop() from being called every frame. The agent must be enabled and the
		// object active.
		if (!this.isNavMeshAgentStoped && this.navMeshAgent.enabled && base.gameObject.activeSelf)
		{
			this.navMeshAgent.Stop();
			this.isNavMeshAgentStoped = true;
		}
	}

	private void ResumeNavMeshAgent()
	{
		if (this.isNavMeshAgentStoped && this.navMeshAgent.enabled && base.gameObject.activeSelf)
		{
			this.navMeshAgent.Resume();
			this.isNavMeshAgentStoped = false;
		}
	}

	private void Animating(bool isMove)
	{
		this.networkAnimator.animator.SetBool("IsMoving", isMove);
	}

	private void AnimatingAttack()
	{
		this.networkAnimator.SetTrigger("IsAttacking");
	}

	private void AnimatingDie()
	{
		this.networkAnimator.SetTrigger("IsDying");
	}

	private void PlantGuardLifeOut()
	{
		this.SetExpired(1);
	}
}
