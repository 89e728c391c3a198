/*
 * Third-person orbit camera. LateUpdate turns mouse movement and scroll into yaw, pitch and
 * distance, then places the camera behind target.position plus targetOffset along that rotation. A
 * sphere cast shortens the distance so that walls do not come between the camera and the focus
 * point. Escape toggles input handling and the cursor lock; while input is off, the camera keeps
 * following at its last angles.
 */
using UnityEngine;

public class TPSCamera : MonoBehaviour
{
    [Header("Target")]
    public Transform target;

    // 注視点の高さと左右のズレ (好み通りに効くように左右も調整できる)
    public Vector3 targetOffset = new Vector3(0f, 1.4f, 0f);

    [Header("Distance")]
    public float distance = 4f;
    public float minDistance = 1f;
    public float maxDistance = 10f;
    public float scrollSpeed = 2f;

    [Header("Sensitivity")]
    public float sensitivityX = 3f;
    public float sensitivityY = 2f;

    [Header("Vertical Clamp")]
    public float minY = -20f;
    public float maxY = 70f;

    [Header("Collision")]
    [Tooltip("カメラを遮るもの")]
    public LayerMask collisionMask = ~0;

    [Tooltip("カメラの当たりの太さ。壁から離す余白になる")]
    public float collisionRadius = 0.2f;

    float rotX;
    float rotY;
    /// <summary>
    /// When false, mouse and wheel input are ignored, but the camera still follows and still avoids
    /// walls.
    /// </summary>
    bool cameraActive = true;
    readonly RaycastHit[] hits = new RaycastHit[16];

    void Start()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    void LateUpdate()
    {
        // Esc でカメラ操作のオン / オフを切り替える (オンならカーソルを固定して隠し、オフなら解放して表示する)
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            cameraActive = !cameraActive;
            Cursor.lockState = cameraActive ? CursorLockMode.Locked : CursorLockMode.None;
            Cursor.visible = !cameraActive;
        }

        if (target == null) return;

        if (cameraActive)
        {
            // マウスで回転
            rotX += Input.GetAxis("Mouse X") * sensitivityX;
            rotY -= Input.GetAxis("Mouse Y") * sensitivityY;
            // Pitch is clamped, but yaw is unbounded and keeps accumulating.
            rotY = Mathf.Clamp(rotY, minY, maxY);

            // ホイールで距離変更
            distance -= Input.GetAxis("Mouse ScrollWheel") * scrollSpeed;
            distance = Mathf.Clamp(distance, minDistance, maxDistance);
        }

        Quaternion rot = Quaternion.Euler(rotY, rotX, 0f);
        Vector3 center = target.position + targetOffset;
        // The camera sits behind the focus along the view direction: with both angles at 0, it is
        // on the world -Z side of the target.
        Vector3 dir = -(rot * Vector3.forward);

        // カメラの後ろに壁があったらそこまでに詰める。注視点は詰めない
        transform.position = center + dir * BlockedDistance(center, dir);
        transform.LookAt(center);
    }

    // center から dir の方向に、遮るものがギリギリまで行ける距離
    float BlockedDistance(Vector3 center, Vector3 dir)
    {
        // A sphere of radius collisionRadius stops at the surface, which keeps that much margin
        // from walls. The cast length is the current scroll distance.
        int count = Physics.SphereCastNonAlloc(center, collisionRadius, dir, hits,
            distance, collisionMask, QueryTriggerInteraction.Ignore);
        float nearest = distance;
        for (int i = 0; i < count; i++)
        {
            Collider col = hits[i].collider;
            // プレイヤー自身のコライダーは遮りとして見ない
            if (col.transform.IsChildOf(target)) continue;
            if (target.IsChildOf(col.transform)) continue;

            if (hits[i].distance < nearest) nearest = hits[i].distance;
        }

        // With no blocking hit, the full distance is used.
        return nearest;
    }
}
