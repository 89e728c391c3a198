/*
 * Sets the Animator on this GameObject to the configured speed once at Start. Without an Animator
 * it does nothing.
 */
using UnityEngine;

// Animator の再生速度をあらかじめ決めた値に合わせる
public class AnimatorSpeedSetter : MonoBehaviour
{
    [Tooltip("設定する再生速度 (1 で通常)")]
    public float speed = 1f;

    void Start()
    {
        var animator = GetComponent<Animator>();
        if (animator != null)
        {
            animator.speed = speed;
        }
    }
}
