/*
 * Manages a player's selectable skill slot and its visual feedback. The slot is a SyncVar that
 * ChangeSkill cycles. Its hook lights the matching arcane circle particle effect. For the local
 * player it also calls the lightning and frost clear methods and plays a sound; on other players
 * it defers to AssassinCloak. Each SetSkillCoolDownEffect call moves the cooldown image one
 * smoothed step, using the image that OnStartLocalPlayer finds.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

/// <summary>
/// 玩家技能 - 包含不同負責不同技能的腳本
/// </summary>
public class PlayerSkill : NetworkBehaviour
{
	public AudioClip skillChangeSound;
	public ParticleSystem[] arcaneCircleEffects;
	public float skillCoolDownSmoothTime;
	public float skillCoolDownRange;
	public float skillCoolDownAlphaThreshold;
	public int skillMaxSlot;

	private AudioSource audioSource;
	private PlayerHealth playerHealth;
	private Image skillCoolDownImage;
	private RectTransform skillCoolDownRectTransform;
	private Vector2 skillImageInitialPos;
	private float smoothSkillCoolDown;
	private float smoothSkillCoolDownAlpha;

	[SyncVar(hook = "OnSkillChanged")]
	private int skillSlot;
	private bool isSkillReady;

	// 客戶端開始前的設定
	public override void PreStartClient()
	{
		// 找組件
		audioSource = GetComponent<AudioSource>();
		playerHealth = GetComponent<PlayerHealth>();

		// 技能冷卻初始化
		smoothSkillCoolDown = 0f;
		smoothSkillCoolDownAlpha = 0f;

		// 初始技能值設成 0
		// (on the server: a client joining a running match keeps the synced slot and its circle)
		if (isServer)
		{
			skillSlot = 0;
		}

		// 設定技能準備好 = false
		isSkillReady = false;

		// arcane circle 效果 - 加一個光圈效果
		if (arcaneCircleEffects[skillSlot].isStopped)
		{
			// Uses the synced slot, so a joining client lights the circle of the slot already
			// selected.
			arcaneCircleEffects[skillSlot].Play();
		}
	}

	// 本地玩家開始時需執行的
	public override void OnStartLocalPlayer()
	{
		// 找組件
		GameObject skillUIGameObj = GameObject.Find("SkillCoolDownImage");
		skillCoolDownImage = skillUIGameObj.GetComponent<Image>();
		skillCoolDownRectTransform = skillUIGameObj.GetComponent<RectTransform>();
		skillImageInitialPos = skillCoolDownRectTransform.anchoredPosition;
	}

	// 切換技能
	public void ChangeSkill()
	{
		int newSkillSlot = skillSlot;
		newSkillSlot++;
		// Cycles slots: with skillMaxSlot 3, slot 2 wraps to 0, and the hook then updates circles
		// on clients.
		skillSlot = newSkillSlot % skillMaxSlot;
	}

	// 成功切換技能
	void OnSkillChanged(int slot)
	{
		skillSlot = slot;

		// 使用技能就加 arcane circle 的發光特效;
		// 切換到其它技能, 該技能發光關掉
		for (int i = 0; i < arcaneCircleEffects.Length; i++)
		{
			if (i == slot && arcaneCircleEffects[i].isStopped)
			{
				arcaneCircleEffects[i].Play();
			}
			else if (arcaneCircleEffects[i].isPlaying)
			{
				arcaneCircleEffects[i].Stop();
				arcaneCircleEffects[i].Clear();
			}
		}

		// 玩家本尊
		if (isLocalPlayer)
		{
			// 關閉閃電與光環
			if (GetComponent<MageLightning>() != null)
			{
				GetComponent<MageLightning>().ClearLighting();
			}

			if (GetComponent<MageFrost>() != null)
			{
				GetComponent<MageFrost>().ClearFrosting();
			}

			// 執行切換技能音效
			audioSource.clip = skillChangeSound;
			audioSource.Play();
		}
		else
		{
			// 當玩家是 Assassin, 會隱藏, 避免因為切換技能音效把 Assassin 出賣了..
			if (GetComponent<AssassinCloak>() != null)
			{
				GetComponent<AssassinCloak>().CheckCloakHideArcane();
			}
		}
	}

	// 拿目前技能欄位
	public int GetSkillSlot()
	{
		return skillSlot;
	}

	// 設定 arcane 顏色
	public void SetArcaneCircleColor(Color color)
	{
		for (int i = 0; i < arcaneCircleEffects.Length; i++)
		{
			// Circle index 1 is drawn at half opacity, all others opaque.
			if (i == 1)
			{
				color.a = 0.5f;
			}
			else
			{
				color.a = 1f;
			}
			arcaneCircleEffects[i].startColor = color;

			// 重新執行特效
			if (arcaneCircleEffects[i].isPlaying)
			{
				arcaneCircleEffects[i].Stop();
				arcaneCircleEffects[i].Clear();
				arcaneCircleEffects[i].Play();
			}
		}
	}

	// 讓技能按鈕開始冷卻
	public void SetSkillCoolDownEffect(float skillTm, float skillInterval)
	{
		// 新的一波
		if (skillTm < skillInterval && isSkillReady)
		{
			skillCoolDownImage.color = new Color(255, 255, 255, 0);
			skillCoolDownRectTransform.anchoredPosition = skillImageInitialPos;
			smoothSkillCoolDown = 0f;
			smoothSkillCoolDownAlpha = 0f;
			isSkillReady = false;
		}

		// 技能 cool down
		float skillCoolDown = skillTm / skillInterval;
		skillCoolDown = skillCoolDown < 1 ? skillCoolDown : 1f;

		// 依玩家血量比例
		float healthScale = playerHealth.GetHealthScale();
		// Example: skillTm 1 and skillInterval 4 give 0.25; with skillCoolDownRange 100 and half
		// health the image slides 12.5 units right.
		float skillUpdateRange = skillCoolDown * skillCoolDownRange * healthScale;

		float skillAlpha;
		if (healthScale > 0)
		{
			// Opaque until the threshold, then fading as cooldown nears 1; at zero health it is
			// hidden.
			skillAlpha = skillCoolDown < skillCoolDownAlphaThreshold ? 1f : 1f - skillCoolDown;
		}
		else
		{
			skillAlpha = 0f;
		}

		// 設定技能位置與淡度改變速度
		float smoothSkillCoolDownVelocity = 0f;
		float smoothSkillCoolDownAlphaVelocity = 0f;

		// 透過 SmoothDamp 來設定技能動態與淡化效果
		smoothSkillCoolDown = Mathf.SmoothDamp(smoothSkillCoolDown, skillUpdateRange, ref smoothSkillCoolDownVelocity, skillCoolDownSmoothTime);
		smoothSkillCoolDownAlpha = Mathf.SmoothDamp(smoothSkillCoolDownAlpha, skillAlpha, ref smoothSkillCoolDownAlphaVelocity, skillCoolDownSmoothTime);
		skillCoolDownRectTransform.anchoredPosition = new Vector2(skillImageInitialPos.x + smoothSkillCoolDown, skillImageInitialPos.y);
		skillCoolDownImage.color = new Color(255, 255, 255, smoothSkillCoolDownAlpha);

		// 若冷卻結束
		if (skillTm >= skillInterval && !isSkillReady)
		{
			isSkillReady = true;
		}
	}

	// 隱藏 arcane
	public void HideArcane(bool isHide)
	{
		// Only the current slot's circle is hidden or shown.
		if (isHide && arcaneCircleEffects[skillSlot].isPlaying)
		{
			arcaneCircleEffects[skillSlot].Stop();
			arcaneCircleEffects[skillSlot].Clear();
		}
		else if (!isHide && arcaneCircleEffects[skillSlot].isStopped)
		{
			arcaneCircleEffects[skillSlot].Play();
		}
	}
}
