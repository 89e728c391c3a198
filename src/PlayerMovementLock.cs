/*
 * Sets the static PlayerController.MovementLocked flag on enable and clears it on disable.
 */
using UnityEngine;

// 有効な間、プレイヤーの移動を止める。
public class PlayerMovementLock : MonoBehaviour
{
	private void OnEnable()
	{
		PlayerController.MovementLocked = true;
	}

	private void OnDisable()
	{
		PlayerController.MovementLocked = false;
	}
}
