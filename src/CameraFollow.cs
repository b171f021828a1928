using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// 攝影機跟隨 - 保持在玩家正上方
/// </summary>
public class CameraFollow : NetworkBehaviour
{
	public Transform playerTransform;

	// 更新
	void Update()
	{
		// The camera keeps its own height and follows the player's x and z.
		if (playerTransform == null)
		{
			return;
		}
		transform.position = new Vector3(playerTransform.position.x, transform.position.y, playerTransform.position.z);
	}
}
