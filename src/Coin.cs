using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// 金幣 - 玩家死亡時掉落, 碰到的玩家撿起
/// </summary>
public class Coin : NetworkBehaviour
{
	private int coin;

	// 設定金幣數
	public void SetCoin(int coin)
	{
		this.coin = coin;
	}

	// 玩家撿起金幣
	[ServerCallback]
	void OnTriggerEnter(Collider other)
	{
		// A dead player, such as the one who dropped the coin, does not pick it up.
		PlayerScore playerScore = other.GetComponent<PlayerScore>();
		if (playerScore == null || other.GetComponent<PlayerHealth>().CheckDead())
		{
			return;
		}
		playerScore.AddGold(coin);
		Destroy(gameObject);
	}
}
