/*
 * A bombing projectile whose particle collisions deal area damage on the server. SetOwner, called
 * before spawn, records the caster's name and a synced direction that clients apply as rotation in
 * PreStartClient. Each collision event probes a sphere of bombingRadius. In it, players and AIs
 * other than the owner take damage, adjusted by any gargoyle evolve component, totems and guards
 * are expired, and copies owned by others are removed. When TakeDamage returns true the owner is
 * credited with a kill.
 */
using UnityEngine;
using UnityEngine.Networking;

public class BallBombing : NetworkBehaviour {
	public int hitDamage;
	public float destroyDelay;
	public float bombingRadius;

	// Components
	AudioSource audioSource;
	ParticleSystem ballBombingEffect;

	// Global variables
	string owner;
	/// <summary>
	/// Set on the server through SetOwner; as a SyncVar its value travels to clients with the
	/// spawned object.
	/// </summary>
	[SyncVar] Vector3 lookRotation;

	public override void PreStartClient() {
		// Get components
		audioSource = GetComponent<AudioSource>();

		// Algorithm
		transform.rotation = Quaternion.LookRotation(lookRotation);

		ballBombingEffect = GetComponent<ParticleSystem>();
		// Lifetime is emission duration plus particle lifetime plus destroyDelay, e.g. 1 + 2 + 0.5
		// gives 3.5 seconds.
		Destroy(gameObject, ballBombingEffect.duration + ballBombingEffect.startLifetime + destroyDelay);
	}

	void OnParticleCollision(GameObject other) {
		if (!isServer) {
			return;
		}

		// Algorithm for hit
		ParticleCollisionEvent[] collisionEvents = new ParticleCollisionEvent[ballBombingEffect.GetSafeCollisionEventSize()];
		int collisionEventNumber = ballBombingEffect.GetCollisionEvents(other, collisionEvents);
		for (int i = 0; i < collisionEventNumber; i++) {
			// One sphere per event, so a collider near several impact points is processed once per
			// point.
			Collider[] hitColliders = Physics.OverlapSphere(collisionEvents[i].intersection, 
			                                                bombingRadius);
			for (int j = 0; j < hitColliders.Length; j++) {
				PlayerHealth playerHealth = hitColliders[j].GetComponent<PlayerHealth>();
				AIHealth aiHealth = hitColliders[j].GetComponent<AIHealth>();
				// Without a gargoyle evolve component the base hitDamage is used unchanged.
				int modifiedHitDamage = hitDamage;
				GargoyleEvolve playerGargoyleEvolve = hitColliders[j].GetComponent<GargoyleEvolve>();
				AIGargoyleEvolve aiGargoyleEvolve = hitColliders[j].GetComponent<AIGargoyleEvolve>();
				if (playerGargoyleEvolve != null) {
					modifiedHitDamage = playerGargoyleEvolve.CheckGetEvolveDamage(false, hitDamage);
				} else if (aiGargoyleEvolve != null) {
					modifiedHitDamage = aiGargoyleEvolve.CheckGetEvolveDamage(false, hitDamage);
				}

				if (playerHealth != null) {
					// Colliders whose name matches the owner string are skipped, so the caster
					// takes no damage from its own bomb.
					if (hitColliders[j].name != owner) {
						if (playerHealth.TakeDamage(modifiedHitDamage)) {
							CheckAddKill();
						}
						// Each damaged collider plays the hit sound on clients, so several hits
						// can play it several times.
						RpcParticleCollision();
					}
				} else if (aiHealth != null) {
					if (hitColliders[j].name != owner) {
						if (aiHealth.TakeDamage(modifiedHitDamage)) {
							CheckAddKill();
						}
						RpcParticleCollision();
					}
				} else if (hitColliders[j].GetComponent<QuakeTotem>() != null) {
					hitColliders[j].GetComponent<QuakeTotem>().SetExpired();
				} else if (hitColliders[j].GetComponent<FireTotem>() != null) {
					hitColliders[j].GetComponent<FireTotem>().SetExpired();
				} else if (hitColliders[j].GetComponent<ShockTotem>() != null) {
					hitColliders[j].GetComponent<ShockTotem>().SetExpired();
				} else if (hitColliders[j].GetComponent<PlantGuard>() != null) {
					hitColliders[j].GetComponent<PlantGuard>().SetExpired(1);
				} else if (hitColliders[j].GetComponent<WolfGuard>() != null) {
					hitColliders[j].GetComponent<WolfGuard>().SetExpired(1);
				} else if (hitColliders[j].GetComponent<BearGuard>() != null) {
					hitColliders[j].GetComponent<BearGuard>().SetExpired(1);
				} else {
					JokerDuplication jokerDuplication = hitColliders[j].GetComponent<JokerDuplication>();
					if (jokerDuplication != null && owner != jokerDuplication.GetOwner()) {
						jokerDuplication.SetExpired();
					}
				}
			}
		}
	}

	[ClientRpc]
	void RpcParticleCollision() {
		audioSource.Play();
	}

	public void SetOwner(string name, Vector3 bombingToHit) {
		owner = name;
		lookRotation = bombingToHit;
	}

	// Called in OnParticleCollision
	void CheckAddKill() {
		// No kill is credited when the owner is empty or gone; otherwise the owner must have
		// PlayerScore or AIScore.
		if (owner != string.Empty) {
			GameObject player = GameObject.Find(owner);
			if (player == null) {
				return;
			}
			PlayerScore playerScore = player.GetComponent<PlayerScore>();
			AIScore aiScore = player.GetComponent<AIScore>();
			if (playerScore != null) {
				playerScore.AddKill();
			} else {
				aiScore.AddKill();
			}
		}
	}
}
