using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// A thrown dart as a dead-aim shot meets it: expiring it ends it.
/// </summary>
public class Dart : NetworkBehaviour
{
	public void SetExpired()
	{
		Destroy(gameObject);
	}
}
