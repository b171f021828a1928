using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// A thrown ice spike as a dead-aim shot meets it: expiring it ends it.
/// </summary>
public class IceSpike : NetworkBehaviour
{
	public void SetExpired()
	{
		Destroy(gameObject);
	}
}
