/*
 * On the server, passes each non-trigger, Player-tagged collider staying in this child trigger to
 * the parent PlantGuard's SetAttack.
 */
using UnityEngine;
using UnityEngine.Networking;

public class PlantGuardDetectAttack : NetworkBehaviour
{
	private PlantGuard plantGuard;

	private void Start()
	{
		plantGuard = GetComponentInParent<PlantGuard>();
	}

	[ServerCallback]
	private void OnTriggerStay(Collider other)
	{
		if (!NetworkServer.active)
		{
			return;
		}
		if (other.isTrigger)
		{
			return;
		}
		if (other.CompareTag("Player"))
		{
			plantGuard.SetAttack(other.gameObject);
		}
	}
}
