/*
 * Child trigger that feeds a PlantGuard on the server. Player-tagged non-trigger colliders staying
 * inside are offered through SetSpot, and leaving ones go to SetIdle, which clears the target only
 * when it was the current one.
 */
using UnityEngine;
using UnityEngine.Networking;

public class PlantGuardSpot : NetworkBehaviour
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
			plantGuard.SetSpot(other.gameObject);
		}
	}

	[ServerCallback]
	private void OnTriggerExit(Collider other)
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
			plantGuard.SetIdle(other.gameObject);
		}
	}
}
