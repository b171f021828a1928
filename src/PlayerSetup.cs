/*
 * Gives each player object its name and arcane circle color. Values stored by
 * AddPrePlayerNameAndColor are copied into SyncVars by a command sent when the local player
 * starts. Hooks, plus a per-frame check on other players, apply them to the object name and to
 * PlayerSkill's circles. The local player start also points the main camera's follow script at
 * this player.
 */
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// 設置玩家(名字、顏色等..)
/// </summary>
public class PlayerSetup : NetworkBehaviour
{
	[SyncVar(hook = "OnPlayerNameAdd")]
	private string playerName;
	[SyncVar(hook="OnPlayerColorAdd")]
	private Color playerColor;

	private string prePlayerName;
	private Color prePlayerColor;

	// 本地玩家開始時需執行的
	public override void OnStartLocalPlayer()
	{
		// 將 MainCamera 的 CameraFollow 指到玩家位置
		GameObject.Find("Main Camera").GetComponent<CameraFollow>().playerTransform = transform;
		GameObject.Find("Main Camera").GetComponent<CameraFollow>().enabled = true;

		// 開啟主攝影機
		GameObject.Find("Main Camera").GetComponent<Camera>().enabled = true;

		// 設置名字
		CmdSetPlayerNameAndColor();
	}

	// 更新
	void Update()
	{
		// 比如玩家 A 的畫面中有 B.. 先確定 B 有進入遊戲
		// 確定名字改變了, 遊戲物件名字也改成玩家名字
		// 並改變 arcane 物件色彩
		if (isLocalPlayer)
		{
			return;
		}
		// Renaming the object marks the values as applied, so the color is reapplied only while
		// the object name differs from the synced name.
		if (this.transform.name != playerName)
		{
			this.transform.name = playerName;
			gameObject.GetComponent<PlayerSkill>().SetArcaneCircleColor(playerColor);
		}
	}

	// 設置名字
	[Command]
	void CmdSetPlayerNameAndColor()
	{
		playerName = prePlayerName;
		playerColor = prePlayerColor;
	}

	// 設置玩家名字
	void OnPlayerNameAdd(string name)
	{
		playerName = name;
		this.transform.name = name;
	}

	// 設置玩家arcaneCircle的顏色
	void OnPlayerColorAdd(Color color)
	{
		playerColor = color;
		gameObject.GetComponent<PlayerSkill>().SetArcaneCircleColor(color);
	}

	// 增加初始名字與色彩
	public void AddPrePlayerNameAndColor(string name, Color color)
	{
		prePlayerName = name;
		prePlayerColor = color;
	}

	// 拿玩家顏色
	public Color GetPlayerColor()
	{
		return playerColor;
	}
}
