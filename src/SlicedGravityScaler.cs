/*
 * Adds extra gravity to a non-kinematic Rigidbody on each physics step.
 */
using UnityEngine;

// 切断したピースが重力で落ちる速さを上げる。
public class SlicedGravityScaler : MonoBehaviour
{
    [Tooltip("1 = 標準重力。3 なら 3 倍速で落下する。")]
    public float gravityMultiplier = 3f;

    Rigidbody rb;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
    }

    void FixedUpdate()
    {
        if (rb == null || rb.isKinematic) return;

        // Unity already applies normal gravity, so a multiplier of 3 adds 2g more. A multiplier of
        // 1 adds nothing.
        rb.AddForce(Physics.gravity * (gravityMultiplier - 1f) * rb.mass, ForceMode.Force);
    }
}
