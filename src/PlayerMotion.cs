using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// 玩家移動 - 依控制器給的方向移動與轉向
/// </summary>
public class PlayerMotion : NetworkBehaviour
{
	public float moveSpeed;

	private Animator animator;
	private Rigidbody rigbody;
	private PlayerEffect playerEffect;
	private PlayerHealth playerHealth;
	private OrgeMidget orgeMidget;
	private Vector3 lastPosition;

	// 客戶端開始前的設定
	public override void PreStartClient()
	{
		animator = GetComponent<Animator>();
		rigbody = GetComponent<Rigidbody>();
		playerEffect = GetComponent<PlayerEffect>();
		playerHealth = GetComponent<PlayerHealth>();
		orgeMidget = GetComponent<OrgeMidget>();
		lastPosition = transform.position;
	}

	// 設定移動
	public void SetMotion(bool isMove, Vector3 direction)
	{
		// A non-zero direction turns the player even without moving, so a shot goes where the
		// controller aimed it.
		if (direction != Vector3.zero)
		{
			transform.rotation = Quaternion.LookRotation(direction);
		}

		if (isMove)
		{
			// A midget Orge runs at the midget speed.
			float speed = orgeMidget != null && orgeMidget.CheckMidget() ? orgeMidget.GetMidgetMaxMoveSpeed() : moveSpeed;
			rigbody.MovePosition(rigbody.position + direction.normalized * speed * Time.deltaTime);
		}

		animator.SetBool("IsMoving", isMove);

		Vector3 moved = transform.position - lastPosition;
		moved.y = 0f;
		lastPosition = transform.position;
		if (moved != Vector3.zero)
		{
			CmdCheckVenomous(moved.magnitude);
		}
	}

	// 中毒 - 移動距離造成傷害
	[Command]
	void CmdCheckVenomous(float distance)
	{
		int damage = playerEffect.CheckVenomous(distance);
		if (damage > 0 && playerHealth.TakeDamage(damage))
		{
			// The kill goes to the venom's owner.
			GameObject owner = GameObject.Find(playerEffect.GetVenomousOwner());
			if (owner == null)
			{
				return;
			}
			if (owner.GetComponent<PlayerScore>() != null)
			{
				owner.GetComponent<PlayerScore>().AddKill();
			}
			else
			{
				owner.GetComponent<AIScore>().AddKill();
			}
		}
	}
}
