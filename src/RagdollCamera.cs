/*
 * Added to the main camera when a ragdoll starts. Start records the camera's offset from the
 * target; LateUpdate then eases the position toward target plus offset and eases the rotation
 * toward facing the target.
 */
using UnityEngine;

/// <summary>
/// ラグドールになったボーンを追う。
/// 位置は最初のオフセットを保って追い、向きはボーンを注視する。
/// </summary>
public class RagdollCamera : MonoBehaviour
{
    public Transform target;

    [Tooltip("位置追従の速さ")]
    public float followSpeed = 4f;

    [Tooltip("注視の速さ")]
    public float lookSpeed = 6f;

    private Vector3 offset;

    void Start()
    {
        if (target != null) offset = transform.position - target.position;
    }

    // カメラはボーンの移動後に動かすので LateUpdate
    void LateUpdate()
    {
        if (target == null) return;

        var desired = target.position + offset;
        // The step is followSpeed times deltaTime, so a speed of 4 at 60 fps closes about 7
        // percent of the gap each frame.
        transform.position = Vector3.Lerp(transform.position, desired, followSpeed * Time.deltaTime);

        var dir = target.position - transform.position;
        // Skips turning when the camera is almost on the target, where LookRotation has no usable
        // direction.
        if (dir.sqrMagnitude > 0.001f)
        {
            var look = Quaternion.LookRotation(dir);
            transform.rotation = Quaternion.Lerp(transform.rotation, look, lookSpeed * Time.deltaTime);
        }
    }
}
