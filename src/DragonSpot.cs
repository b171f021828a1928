/*
 * On the server, hands each non-trigger Player-tagged collider that stays in this trigger to the
 * parent Dragon's SetSpot.
 */
using UnityEngine;
using UnityEngine.Networking;

public class DragonSpot : NetworkBehaviour {
	private Dragon dragon;

	void Start () {
		dragon = GetComponentInParent<Dragon> ();
	}

	[ServerCallback]
	void OnTriggerStay(Collider other)
	{
		if (!NetworkServer.active)
		{
			return;
		}
			
		if (other.isTrigger == true)
		{
			return;
		}

		if (other.CompareTag ("Player")) {
			dragon.SetSpot (other.gameObject);
		}
	}
}
