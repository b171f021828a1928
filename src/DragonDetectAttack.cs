/*
 * On the server, hands each non-trigger Player-tagged collider that stays in this trigger to the
 * parent Dragon as an attack target.
 */
using UnityEngine;
using UnityEngine.Networking;

public class DragonDetectAttack : NetworkBehaviour {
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
			dragon.SetAttack (other.gameObject);
		}
	}
}
