using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// 玩家血量 - 受傷、死亡、Orge 變身的血量
/// </summary>
public class PlayerHealth : NetworkBehaviour
{
	public AudioClip hitSound;
	[SyncVar]
	public int maxHealth;

	private AudioSource audioSource;

	[SyncVar]
	private int health;

	// 客戶端開始前的設定
	public override void PreStartClient()
	{
		audioSource = GetComponent<AudioSource>();
		health = maxHealth;
	}

	// 受到傷害
	public bool TakeDamage(int damage)
	{
		// The damage is taken as given, and only the hit that kills returns true, so a dead player
		// takes no more damage and gives no second kill.
		if (CheckDead())
		{
			return false;
		}

		health = health - damage;
		if (health > 0)
		{
			return false;
		}

		health = 0;
		Dead();
		return true;
	}

	// 玩家死亡 - 死亡數加一, 掉落金幣, 結束 Orge 的變身
	void Dead()
	{
		PlayerScore playerScore = GetComponent<PlayerScore>();
		playerScore.AddDead();
		playerScore.LoseGold();

		// The server-side ends skip the command round trip; each runs only while its form is on.
		OrgeAvatar orgeAvatar = GetComponent<OrgeAvatar>();
		OrgeSlinger orgeSlinger = GetComponent<OrgeSlinger>();
		OrgeMidget orgeMidget = GetComponent<OrgeMidget>();
		if (orgeAvatar != null && orgeAvatar.CheckAvatar())
		{
			orgeAvatar.LoseAvatarServer();
		}
		if (orgeSlinger != null && orgeSlinger.CheckSlinger())
		{
			orgeSlinger.LoseSlingerServer();
		}
		if (orgeMidget != null && orgeMidget.CheckMidget())
		{
			orgeMidget.LoseMidgetServer();
		}
	}

	// 是否死亡
	public bool CheckDead()
	{
		return health <= 0;
	}

	// 拿血量比例
	public float GetHealthScale()
	{
		return (float)health / maxHealth;
	}

	// Orge 變身的血量
	public void SetOrgeAvatarHealth(bool isAvatar, float healthFactor)
	{
		// Health and its maximum are scaled up by the factor and back down by the same factor.
		float factor = isAvatar ? healthFactor : 1f / healthFactor;
		health = Mathf.RoundToInt(health * factor);
		maxHealth = Mathf.RoundToInt(maxHealth * factor);
	}

	// 執行被打中的音效
	public void PlayHitSound()
	{
		audioSource.clip = hitSound;
		audioSource.Play();
	}
}
