/*
 * A thrown projectile whose hits are resolved only on the server. When a client starts it, it
 * spins, switches gravity on after gravityDelay and destroys itself after lifeTime. The first
 * server collision marks it expired and adjusts damage for evolving gargoyles. It then tries
 * player targets, AI targets, totems, duplicates and guards, in that order. A damaging hit tells
 * clients to play the hit sound and remove the sling, while other hits either destroy it or make
 * it drop. Kills go to the object whose name was given to SetOwner.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Sling : NetworkBehaviour
{
	public float lifeTime;
	public float gravityDelay;
	public int hitDamage;

	private Rigidbody rigbody;
	private string owner;
	/// <summary>
	/// Set on the first handled collision or by SetExpired, so later contacts do nothing.
	/// </summary>
	private bool isExpired;

	public override void PreStartClient()
	{
		rigbody = GetComponent<Rigidbody>();
		isExpired = false;

		// The sling flies straight until the delay passes; RpcUseGravity can bring the drop
		// forward.
		Invoke("UseGravity", gravityDelay);
		Destroy(gameObject, lifeTime);

		rigbody.AddTorque(transform.up);
	}

	private void OnCollisionEnter(Collision collision)
	{
		if (!isServer)
		{
			return;
		}
		if (isExpired)
		{
			return;
		}
		isExpired = true;

		PlayerHealth playerHealth = collision.collider.GetComponent<PlayerHealth>();
		AIHealth aiHealth = collision.collider.GetComponent<AIHealth>();
		WarriorBlock warriorBlock = collision.collider.GetComponent<WarriorBlock>();
		GargoyleCure gargoyleCure = collision.collider.GetComponent<GargoyleCure>();
		AIGargoyleCure aiGargoyleCure = collision.collider.GetComponent<AIGargoyleCure>();
		int damage = hitDamage;
		GargoyleEvolve gargoyleEvolve = collision.collider.GetComponent<GargoyleEvolve>();
		AIGargoyleEvolve aiGargoyleEvolve = collision.collider.GetComponent<AIGargoyleEvolve>();
		// Evolve components may replace hitDamage; the player version takes precedence if both are
		// present.
		if (gargoyleEvolve != null)
		{
			damage = gargoyleEvolve.CheckGetEvolveDamage(true, hitDamage);
		}
		else if (aiGargoyleEvolve != null)
		{
			damage = aiGargoyleEvolve.CheckGetEvolveDamage(true, hitDamage);
		}

		if (playerHealth != null)
		{
			// A block or an active cure skips the damage and falls through to the AI and object
			// checks below, which end in gravity if nothing else matches.
			if (warriorBlock == null || !warriorBlock.CheckBlocking(transform.position))
			{
				if (gargoyleCure == null || !gargoyleCure.CheckCure())
				{
					if (playerHealth.TakeDamage(damage))
					{
						// A true result from TakeDamage credits a kill, but hitting the owner's
						// own object awards nothing.
						if (collision.collider.name != owner)
						{
							CheckAddKill();
						}
					}
					// Sent whenever damage was applied, whether or not it killed.
					RpcCollisionEnter(collision.collider.name);
					return;
				}

			}
		}
		if (aiHealth != null)
		{
			if (warriorBlock == null || !warriorBlock.CheckBlocking(transform.position))
			{
				if (aiGargoyleCure == null || !aiGargoyleCure.CheckCure())
				{
					if (aiHealth.TakeDamage(damage))
					{
						if (collision.collider.name != owner)
						{
							CheckAddKill();
						}
					}
					RpcCollisionEnter(collision.collider.name);
					return;
				}
			}
		}
		// Totems expire and the sling drops, while duplicates and guards expire and the sling is
		// destroyed at once.
		if (collision.collider.GetComponent<QuakeTotem>() != null)
		{
			collision.collider.GetComponent<QuakeTotem>().SetExpired();
			RpcUseGravity();
		}
		else if (collision.collider.GetComponent<FireTotem>() != null)
		{
			collision.collider.GetComponent<FireTotem>().SetExpired();
			RpcUseGravity();
		}
		else if (collision.collider.GetComponent<ShockTotem>() != null)
		{
			collision.collider.GetComponent<ShockTotem>().SetExpired();
			RpcUseGravity();
		}
		else if (collision.collider.GetComponent<JokerDuplication>() != null)
		{
			collision.collider.GetComponent<JokerDuplication>().SetExpired();
			Destroy(gameObject);
		}
		else if (collision.collider.GetComponent<PlantGuard>() != null)
		{
			collision.collider.GetComponent<PlantGuard>().SetExpired(1);
			Destroy(gameObject);
		}
		else if (collision.collider.GetComponent<WolfGuard>() != null)
		{
			collision.collider.GetComponent<WolfGuard>().SetExpired(1);
			Destroy(gameObject);
		}
		else if (collision.collider.GetComponent<BearGuard>() != null)
		{
			collision.collider.GetComponent<BearGuard>().SetExpired(1);
			Destroy(gameObject);
		}
		else
		{
			RpcUseGravity();
		}
	}

	[ClientRpc]
	void RpcCollisionEnter(string name)
	{
		// Targets are looked up by name, so if several objects share a name, the hit goes to
		// whichever one Find returns. If no object is found, the method returns early and the
		// sling is left in place.
		GameObject hitObject = GameObject.Find(name);
		if (hitObject == null)
		{
			return;
		}
		PlayerHealth playerHealth = hitObject.GetComponent<PlayerHealth>();
		AIHealth aiHealth = hitObject.GetComponent<AIHealth>();
		if (playerHealth != null)
		{
			playerHealth.PlayHitSound();
		}
		else if (aiHealth != null)
		{
			aiHealth.PlayHitSound();
		}

		Destroy(gameObject);
	}

	[ClientRpc]
	void RpcUseGravity()
	{
		// Cancels the pending delayed call, then enables gravity immediately.
		if (IsInvoking("UseGravity"))
		{
			CancelInvoke("UseGravity");
		}
		UseGravity();
	}

	public void SetOwner(string name)
	{
		owner = name;
	}

	private void CheckAddKill()
	{
		// An empty owner credits no one. An owner object without PlayerScore is treated as AI, and
		// its AIScore is used.
		if (owner != string.Empty)
		{
			GameObject ownerInstance = GameObject.Find(owner);
			if (ownerInstance == null)
			{
				return;
			}
			PlayerScore playerScore = ownerInstance.GetComponent<PlayerScore>();
			AIScore aiScore = ownerInstance.GetComponent<AIScore>();
			if (playerScore != null)
			{
				playerScore.AddKill();
			}
			else
			{
				aiScore.AddKill();
			}
		}
	}

	/// <summary>
	/// Lets other code stop this sling from dealing damage and make it fall on every client.
	/// </summary>
	public void SetExpired()
	{
		isExpired = true;
		RpcUseGravity();
	}

	private void UseGravity()
	{
		rigbody.useGravity = true;
	}
}
