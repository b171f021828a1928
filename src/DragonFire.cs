/*
 * A networked dragon fire projectile whose hit sphere follows its single particle. On the server,
 * the first valid contact either gets countered or deals damage. A counter reverses the fire and
 * hands ownership to the counterer. A normal hit damages or expires the target and tells clients
 * to play the blast. Curse doubles the damage, and gargoyle evolve may alter it. Kills credit the
 * owner through PlayerScore or AIScore.
 */
using UnityEngine;
using UnityEngine.Networking;

public class DragonFire : NetworkBehaviour {
	public ParticleSystem blastEffect;
	public float collideOffset, destroyDelay;
	public int hitDamage;

	private AudioSource audioSource;
	private ParticleSystem dragonFireEffect;
	private SphereCollider sphereCollider;
	private ParticleSystem.Particle[] dragonFireParticles;
	private string owner;
	private bool isExpired, isCountered;

	public override void PreStartClient()
	{
		audioSource = GetComponent<AudioSource> ();
		dragonFireEffect = GetComponent<ParticleSystem> ();
		sphereCollider = GetComponent<SphereCollider> ();
		isExpired = false;
		isCountered = false;
		// The fire destroys itself after the particle lifetime plus destroyDelay, even if it never
		// hits.
		Destroy (gameObject, dragonFireEffect.startLifetime + destroyDelay);
	}

	void Start () {
		// Only the first particle is ever read.
		dragonFireParticles = new ParticleSystem.Particle[1];
	}

	void Update () 
	{
		if (dragonFireEffect.GetParticles (dragonFireParticles) == 0) {
			return;
		}

		// Keeps the trigger sphere on the visible fire as it travels.
		sphereCollider.center = dragonFireParticles[0].position;
	}

	void OnTriggerEnter(Collider other) 
	{
		if (!isServer) {
			return;
		}

		if (other.isTrigger) {
			return;
		}

		if (dragonFireEffect.GetParticles (dragonFireParticles) == 0) {
			return;
		}

		// Once the fire has hit, later contacts are ignored. The exception is a countered fire,
		// which may hit once more on its way back.
		if (isExpired && !isCountered) {
			return;
		}

		// After a counter the owner is the counterer, so the reflected fire never hits whoever
		// sent it back.
		if (other.name == owner) {
			return;
		}

		if (other.name == "Arrow(Clone)" || other.name == "VenomousArrow(Clone)" || other.name == "Dart(Clone)" || other.name == "Sling(Clone)" || other.name == "WoodArrow(Clone)" || other.name == "IceSpike(Clone)") {
			return;
		}

		isExpired = true;
		isCountered = false;
		// hitPoint sits collideOffset behind the particle's world point along the fire's forward.
		// With an offset of 0.5 and forward along +Z, it is 0.5 units back on Z. The counter and
		// block checks use this point.
		Vector3 offset = transform.forward * collideOffset;
		var point = transform.TransformPoint (dragonFireParticles[0].position);
		var hitPoint  = point - offset;

		WarriorCounter warriorCounter = other.GetComponent<WarriorCounter> ();
		AIWarriorCounter aiWarriorCounter = other.GetComponent<AIWarriorCounter> ();

		// && binds tighter than ||, so a successful check on either counter component counts.
		if (warriorCounter != null && warriorCounter.CheckCounter(hitPoint) || aiWarriorCounter != null && aiWarriorCounter.CheckCounter(hitPoint)) {
			isCountered = true;
			// Taking ownership makes kills by the reflected fire credit the counterer.
			owner = other.name;
			RpcCounter (hitPoint, other.name);
		} else {
			PlayerHealth playerHealth = other.GetComponent<PlayerHealth> ();
			AIHealth aiHealth = other.GetComponent<AIHealth> ();
			PlayerEffect playerEffect = other.GetComponent<PlayerEffect> ();
			AIEffect aiEffect = other.GetComponent<AIEffect> ();
			WarriorBlock playerBlock = other.GetComponent<WarriorBlock> ();
			int damage = hitDamage;

			GargoyleEvolve gargoyleEvolve = other.GetComponent<GargoyleEvolve> ();
			AIGargoyleEvolve aiGargoyleEvolve = other.GetComponent<AIGargoyleEvolve> ();
			if (gargoyleEvolve != null) {
				damage = gargoyleEvolve.CheckGetEvolveDamage (false, hitDamage);
			} else if (aiGargoyleEvolve != null) {
				damage = aiGargoyleEvolve.CheckGetEvolveDamage (false, hitDamage);
			}

			if (playerHealth != null) {
				if (playerBlock == null || !playerBlock.CheckBlocking (hitPoint)) {
					// A cursed target takes double damage, so 20 becomes 40. A kill is credited
					// only when TakeDamage returns true and the target is not the owner.
					if (playerHealth.TakeDamage (playerEffect != null && playerEffect.CheckCurse () ? damage * 2 : damage) && other.name != owner) {
						CheckAddKill ();
					}
				}
			} else if (aiHealth != null) {
				// The block check uses WarriorBlock for AI targets as well.
				if (playerBlock == null || !playerBlock.CheckBlocking (hitPoint)) {
					if (aiHealth.TakeDamage (aiEffect != null && aiEffect.CheckCurse () ? damage * 2 : damage) && other.name != owner) {
						CheckAddKill ();
					}
				}
			} else if (other.GetComponent<QuakeTotem> () != null) {
				other.GetComponent<QuakeTotem>().SetExpired();
			} else if (other.GetComponent<FireTotem> () != null) {
				other.GetComponent<FireTotem>().SetExpired();
			} else if (other.GetComponent<ShockTotem> () != null) {
				other.GetComponent<ShockTotem>().SetExpired();
			} else if (other.GetComponent<JokerDuplication> () != null) {
				other.GetComponent<JokerDuplication> ().SetExpired ();
			} else if (other.GetComponent<PlantGuard>() != null) {
				other.GetComponent<PlantGuard>().SetExpired(1);
			} else if (other.GetComponent<WolfGuard>() != null) {
				other.GetComponent<WolfGuard>().SetExpired(1);
			} else if (other.GetComponent<BearGuard>() != null) {
				other.GetComponent<BearGuard>().SetExpired(1);
			}

			// Only the non-countered branch plays the blast and ends the fire.
			RpcTriggerEnter (point);
		}
	}

	[ClientRpc]
	private void RpcCounter(Vector3 point, string name)
	{
		// Clears and deactivates the fire if it is playing, then moves it to the hit point facing
		// backwards, re-centres the collider and reactivates it.
		if (dragonFireEffect.isPlaying) {
			dragonFireEffect.Clear ();
			gameObject.SetActive (false);
		}

		transform.position = point;
		transform.rotation = Quaternion.LookRotation (-transform.forward);
		sphereCollider.center = Vector3.zero;
		gameObject.SetActive (true);
	}

	[ClientRpc]
	private void RpcTriggerEnter(Vector3 point)
	{
		audioSource.Play ();
		// Passing false clears only this system, not its child systems.
		dragonFireEffect.Clear (false);
		blastEffect.transform.position = point;
		if (blastEffect.gameObject.activeSelf == false) {
			blastEffect.gameObject.SetActive (true);
		}
		Destroy(gameObject, destroyDelay);
	}

	/// <summary>
	/// The spawner sets this so the fire skips its caster and credits kills to it.
	/// </summary>
	public void SetOwner(string name)
	{
		owner = name;
	}

	/// <summary>
	/// Finds the owner by object name and uses AIScore when no PlayerScore is present.
	/// </summary>
	void CheckAddKill()
	{
		if(owner != string.Empty)
		{
			GameObject ownerPlayer = GameObject.Find(owner);
			if (ownerPlayer == null) {
				return;
			}
			PlayerScore playerScore = ownerPlayer.GetComponent<PlayerScore> ();
			AIScore aiScore = ownerPlayer.GetComponent<AIScore> ();

			if (playerScore != null) {
				playerScore.AddKill ();
			} else {
				aiScore.AddKill ();
			}
		}
	}
}
