/*
 * On the server, passes each non-trigger Player-tagged collider that enters this trigger to the
 * parent Dragon's CheckSetOwner.
 */
using UnityEngine;
using UnityEngine.Networking;

public class DragonDetectOwner : NetworkBehaviour {
	private Dragon dragon;

	void Start () 
	{
		dragon = GetComponentInParent<Dragon> ();
	}

	[ServerCallback]
	void OnTriggerEnter(Collider other)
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
			dragon.CheckSetOwner(other.gameObject);
		}
	}
}
