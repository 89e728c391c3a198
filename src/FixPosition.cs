/*
 * Pins the local position to position every LateUpdate, overriding animation.
 */
using UnityEngine;

public class FixPosition : MonoBehaviour
{
    [Tooltip("固定する位置 (ローカル座標)")]
    public Vector3 position;

    void LateUpdate()
    {
        transform.localPosition = position;
    }
}
