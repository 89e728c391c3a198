/*
 * Pins the local rotation to the Euler angles in rotation every LateUpdate, overriding animation.
 */
using UnityEngine;

public class FixRotation : MonoBehaviour
{
    [Tooltip("固定する回転 (ローカル座標・オイラー角)")]
    public Vector3 rotation;

    void LateUpdate()
    {
        transform.localRotation = Quaternion.Euler(rotation);
    }
}
