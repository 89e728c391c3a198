/*
 * Shows targetObject while a Player-tagged collider inside this trigger faces this object within
 * viewAngle degrees. The player is remembered on entry, the angle is checked every frame, and
 * leaving the trigger hides the object.
 */
using UnityEngine;

public class ShowWhenLooking : MonoBehaviour
{
    [SerializeField] private GameObject targetObject;
    [SerializeField] private float viewAngle = 30f;

    private Transform player;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            player = other.transform;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (player == other.transform)
        {
            player = null;
            targetObject.SetActive(false);
        }
    }

    void Update()
    {
        if (player == null) return;

        // プレイヤーからB(このオブジェクト)への方向と、プレイヤーの正面の角度を計算
        Vector3 directionToTarget = (transform.position - player.position).normalized;
        // Example: with viewAngle 30, a player facing 20 degrees away from this object sees it,
        // while one at 45 degrees does not.
        float angle = Vector3.Angle(player.forward, directionToTarget);

        // 角度が指定したviewAngle以下なら表示する
        bool isLooking = angle <= viewAngle;
        targetObject.SetActive(isLooking);
    }

}
