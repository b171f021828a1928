/*
 * On the server, passes each non-trigger, Player-tagged collider staying inside this child trigger
 * to the parent WolfGuard's SetAttack.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
public class WolfGuardDetectAttack : NetworkBehaviour
{
	WolfGuard wolfGuard;

	/* Unity Function */
	void Start ()
	{
		wolfGuard = GetComponentInParent<WolfGuard> ();
	}

	[ServerCallback]
	void OnTriggerStay (Collider other)
	{
		if (NetworkServer.active == false) {
			return;
		}

		if (other.isTrigger == true) {
			return;
		}

		if (other.CompareTag ("Player")) {
			wolfGuard.SetAttack (other.gameObject);
		}
	}
}
