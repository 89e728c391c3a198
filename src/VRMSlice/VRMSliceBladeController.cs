/*
 * Moves and turns the blade directly from keyboard and mouse input. Update handles reset first.
 * Then, unless an auto-slash coroutine is running, it applies movement and rotation and may start
 * a new slash. The isAutoSlashing flag keeps manual input and the coroutine from moving the
 * transform at the same time, and ResetBlade clears it along with any running coroutine.
 */
using UnityEngine;

namespace VRMSlice
{
    /// <summary>
    /// 刀オブジェクトにアタッチして使用。
    ///
    /// 操作：
    ///   WASD / 矢印キー  — 前後左右移動
    ///   Q / E             — 上下移動
    ///   マウス右クリック＋ドラッグ — 回転（Yaw はリミットなし）
    ///   マウスホイール    — 前後ズーム
    ///   Space             — オートスラッシュ（左へ高速スライド）
    ///   R                 — 元の位置に復帰
    /// </summary>
    public class VRMSliceBladeController : MonoBehaviour
    {
        [Header("Movement")]
        public float moveSpeed = 3f;
        public float scrollSpeed = 4f;

        [Header("Rotation (右クリックドラッグ)")]
        public float rotateSensitivity = 150f;

        [Header("Auto Slash (Space キー)")]
        [Tooltip("オートスラッシュの移動速度 (m/s)")]
        public float autoSlashSpeed = 8f;
        [Tooltip("オートスラッシュの移動距離 (m)")]
        public float autoSlashDistance = 3f;

        private Vector3 initialPosition;
        private Quaternion initialRotation;

        // 現在の累積 Yaw / Pitch を保持
        private float currentYaw;
        private float currentPitch;

        private bool isAutoSlashing = false;

        void Start()
        {
            initialPosition = transform.position;
            initialRotation = transform.rotation;

            Vector3 euler = transform.rotation.eulerAngles;
            currentYaw   = euler.y;
            // eulerAngles.x lies in 0–360, so 350 becomes -10. Without this, the ±80 clamp in
            // HandleRotation would snap such a pitch to 80.
            currentPitch = euler.x > 180f ? euler.x - 360f : euler.x;
        }

        void Update()
        {
            // R キー：元の位置に復帰
            if (Input.GetKeyDown(KeyCode.R))
            {
                ResetBlade();
                return;
            }

            if (isAutoSlashing) return;

            HandleMovement();
            HandleRotation();

            // Space キー：オートスラッシュ
            if (Input.GetKeyDown(KeyCode.Space))
            {
                StartCoroutine(AutoSlash());
            }
        }

        private void HandleMovement()
        {
            Vector3 move = Vector3.zero;
            // Movement uses world axes, not the blade's local axes, and diagonals are not
            // normalized: W plus D moves at about 1.41 × moveSpeed.
            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))  move.x -= 1f;
            if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow)) move.x += 1f;
            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))    move.z += 1f;
            if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))  move.z -= 1f;
            if (Input.GetKey(KeyCode.Q)) move.y -= 1f;
            if (Input.GetKey(KeyCode.E)) move.y += 1f;
            // Scroll input is added to z and is then also scaled by moveSpeed and deltaTime.
            move.z += Input.GetAxis("Mouse ScrollWheel") * scrollSpeed;
            transform.position += move * moveSpeed * Time.deltaTime;
        }

        private void HandleRotation()
        {
            if (!Input.GetMouseButton(1)) return;

            // 右クリック中のドラッグで角度を蓄積
            currentYaw   += Input.GetAxis("Mouse X") * rotateSensitivity * Time.deltaTime;
            currentPitch -= Input.GetAxis("Mouse Y") * rotateSensitivity * Time.deltaTime;

            // Pitch のみ安全のため ±80° にクランプ。Yaw（左右）は制限なし。
            currentPitch = Mathf.Clamp(currentPitch, -80f, 80f);

            // Roll is always rebuilt as zero, so any initial roll is lost on the first drag.
            transform.rotation = Quaternion.Euler(currentPitch, currentYaw, 0f);
        }

        private System.Collections.IEnumerator AutoSlash()
        {
            isAutoSlashing = true;
            Vector3 startPos = transform.position;
            // The direction is captured once, so the slash follows the blade's left side as it was
            // when the slash started.
            Vector3 endPos   = startPos + (-transform.right) * autoSlashDistance;
            // With the defaults, 3 m at 8 m/s gives 0.375 s.
            float   duration = autoSlashDistance / autoSlashSpeed;
            float   elapsed  = 0f;

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                // Lerp clamps t to 1, so the last frame lands exactly on endPos even when elapsed
                // overshoots duration.
                transform.position = Vector3.Lerp(startPos, endPos, elapsed / duration);
                yield return null;
            }

            isAutoSlashing = false;
        }

        private void ResetBlade()
        {
            StopAllCoroutines();
            isAutoSlashing = false;
            transform.SetPositionAndRotation(initialPosition, initialRotation);

            // Yaw and pitch are rebuilt from the stored rotation so the next drag continues from
            // the reset orientation instead of the old angles.
            Vector3 euler = initialRotation.eulerAngles;
            currentYaw   = euler.y;
            currentPitch = euler.x > 180f ? euler.x - 360f : euler.x;
        }
    }
}
