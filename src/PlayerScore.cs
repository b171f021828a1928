/*
 * Tracks a player's kills, deaths and gold as SyncVars, with feedback shown only for the local
 * player: a particle effect from the kill hook, and a coin sound through a client RPC when gold is
 * added. LoseGold drops half the gold, rounded up, as one spawned coin object and resets gold to
 * 1.
 */
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// 玩家積分 - 殺敵數、死亡數、金幣數
/// </summary>
public class PlayerScore : NetworkBehaviour
{
	public GameObject[] coinObj;
	public AudioClip addCoinSound;
	public ParticleSystem addKillEffect;
	public int[] coinObjNum;
	private AudioSource audioSource;

	[SyncVar(hook = "OnAddKill")]
	private int kill;
	[SyncVar]
	private int dead;
	[SyncVar]
	private int gold;


	// 客戶端開始前的設定
	public override void PreStartClient()
	{
		// 找audioSource
		audioSource = GetComponent<AudioSource>();

		// 設定
		// (on the server: a client joining a running match keeps the synced scores)
		if (isServer)
		{
			kill = 0;
			dead = 0;
			gold = 1;
		}
	}

	// 增加死亡數
	public void AddDead()
	{
		dead = dead + 1;
	}

	// 增加殺敵數
	public void AddKill()
	{
		kill = kill + 1;
	}

	// 增加金幣數
	public void AddGold(int num)
	{
		gold = gold + num;
		RpcAddGold();
	}

	// 執行加殺敵數的特效
	void OnAddKill(int kil)
	{
		// In this networking API a SyncVar hook replaces the automatic assignment, so the field
		// must be set here.
		kill = kil;
		if (isLocalPlayer)
		{
			addKillEffect.Play();
		}
	}

	// 執行吃金幣的音效
	[ClientRpc]
	void RpcAddGold()
	{
		if (isLocalPlayer)
		{
			audioSource.clip = addCoinSound;
			audioSource.Play();
		}
	}

	// 拿玩家死亡數
	public int GetDead()
	{
		return dead;
	}

	// 拿玩家殺敵數
	public int GetKill()
	{
		return kill;
	}

	// 拿玩家金幣數
	public int GetGold()
	{
		return gold;
	}

	// 玩家死亡掉落金幣
	public void LoseGold()
	{
		// Example: gold 7 loses 7 - 3 = 4; the loop takes the first prefab whose coinObjNum entry
		// is at least that amount, or the last prefab if none is.
		int loseGold = gold - gold / 2;
		gold = 1;
		int i = 0;
		while (i < coinObj.Length)
		{
			i++;
			if (loseGold <= coinObjNum[i - 1])
			{
				break;
			}
		}

		GameObject newCoin = Instantiate(coinObj[i - 1], transform.position, Quaternion.identity) as GameObject;
		newCoin.GetComponent<Coin>().SetCoin(loseGold);
		NetworkServer.Spawn(newCoin);
	}
}
