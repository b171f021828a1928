using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Poison arrow. The server resolves the first contact only: a player or AI hit is poisoned for
/// venomousDuration, taking triggerDamage for every triggerDistance it moves, with the kill
/// credited to the owner. Any other contact makes the arrow fall.
/// </summary>
public class VenomousArrow : NetworkBehaviour
{
	public float lifeTime;
	public float venomousDuration;
	public float triggerDistance;
	public int triggerDamage;

	private Rigidbody rigbody;
	private string owner;
	private bool isExpired;

	public override void PreStartClient()
	{
		rigbody = GetComponent<Rigidbody>();
		isExpired = false;
		Destroy(gameObject, lifeTime);
	}

	private void OnCollisionEnter(Collision collision)
	{
		if (!isServer)
		{
			return;
		}
		// The owner's own body does not stop the arrow.
		if (isExpired || collision.collider.name == owner)
		{
			return;
		}
		isExpired = true;

		PlayerEffect playerEffect = collision.collider.GetComponent<PlayerEffect>();
		AIEffect aiEffect = collision.collider.GetComponent<AIEffect>();
		if (playerEffect != null)
		{
			playerEffect.SetVenomous(owner, venomousDuration, triggerDistance, triggerDamage);
			RpcCollisionEnter();
		}
		else if (aiEffect != null)
		{
			aiEffect.SetVenomous(owner, venomousDuration, triggerDistance, triggerDamage);
			RpcCollisionEnter();
		}
		else
		{
			RpcUseGravity();
		}
	}

	[ClientRpc]
	void RpcCollisionEnter()
	{
		Destroy(gameObject);
	}

	[ClientRpc]
	void RpcUseGravity()
	{
		rigbody.useGravity = true;
	}

	public void SetOwner(string name)
	{
		owner = name;
	}

	/// <summary>
	/// Lets other code end the arrow's effect and make it fall on all clients.
	/// </summary>
	public void SetExpired()
	{
		isExpired = true;
		RpcUseGravity();
	}
}
