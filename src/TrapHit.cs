/*
 * A trigger hazard that knocks a ragdoll character in the direction the trap is travelling.
 * LateUpdate tracks the per-frame movement direction. On the first trigger contact with each
 * PlayerRagdoll, the trap plays a hit sound and calls Activate with that direction times
 * knockbackSpeed, flipping any downward part upward. It then attaches an optional effect to a
 * bone. The hit set is cleared in OnEnable so that a reused trap can hit again.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class TrapHit : MonoBehaviour
{
    [Header("Hit SE")]
    public AudioSource audioSource; // 鳴らす AudioSource (アタッチ先とは分けて置く)
    public AudioClip HitSE;         // 当たったときの効果音

    // 接触で PlayerRagdoll のついた対象を吹き飛ばす。
    // 自身の移動方向に押し跳ねる。
    [Header("Knockback")]
    [Tooltip("吹っ飛ばす速さ (m/s)")]
    public float knockbackSpeed = 8f;

    [Tooltip("ボーンコライダー同士の衝突を無視する")]
    public bool ignoreBoneCollisions = true;

    [Header("Body Effect")]
    [Tooltip("倒れたとき体に付けるエフェクト。空なら出さない")]
    public GameObject bodyEffectPrefab;

    [Tooltip("エフェクトを付けるボーン。体と一緒に動く")]
    public HumanBodyBones effectBone = HumanBodyBones.Hips;

    [Tooltip("エフェクトを消すまでの秒数。0 なら消さない")]
    public float effectDuration = 0f;

    // すでに吹き飛ばした対象
    readonly HashSet<PlayerRagdoll> hitRagdolls = new HashSet<PlayerRagdoll>();

    Vector3 previousPosition;
    Vector3 movementDirection;

    void OnEnable()
    {
        // 表示された位置を移動の基準にして、最初のフレームで向きを歪ませない
        previousPosition = transform.position;
        movementDirection = Vector3.zero;

        // リスタートで同じオブジェクトを使い回すので、前の記録は消す
        hitRagdolls.Clear();
    }

    void LateUpdate()
    {
        // 1 フレームの移動量から向きを記録する。止まっていれば直前の向きを保つ
        Vector3 delta = transform.position - previousPosition;
        // A threshold of 1e-6 on squared length ignores movement under 0.001 units per frame and
        // keeps the previous direction.
        if (delta.sqrMagnitude > 1e-6f)
            movementDirection = delta.normalized;

        previousPosition = transform.position;
    }

    void OnTriggerEnter(Collider other)
    {
        PlayerRagdoll playerRagdoll = other.GetComponentInParent<PlayerRagdoll>();
        if (playerRagdoll == null) return;

        // 同じ対象はすでに吹き飛ばしている
        if (hitRagdolls.Contains(playerRagdoll)) return;
        hitRagdolls.Add(playerRagdoll);
        Debug.Log("Hit");

        // 当たった音を鳴らす
        if (HitSE != null && audioSource != null)
        {
            audioSource.PlayOneShot(HitSE);
        }

        // 移動方向に飛ばす
        Vector3 direction = movementDirection;
        if (direction.y < 0f) // downは地面に埋まるので上に向くよう反転させている
        {
            // Example: moving along (0.6, -0.8, 0) becomes (0.6, 0.8, 0), which times 8 gives
            // (4.8, 6.4, 0).
            direction.y = -direction.y;
        }
        Vector3 velocity = direction * knockbackSpeed;

        playerRagdoll.Activate(ignoreBoneCollisions, velocity);

        // 体にエフェクトを付ける
        SpawnBodyEffect(playerRagdoll);
    }

    // 倒れた対象の体 (Animator のボーン) に付けて、一緒に動かす
    void SpawnBodyEffect(PlayerRagdoll ragdoll)
    {
        if (bodyEffectPrefab == null) return;

        // Animator は子の Model に付いていることが多いので子から探す
        Animator anim = ragdoll.GetComponentInChildren<Animator>();
        Transform bone = anim != null && anim.isHuman ? anim.GetBoneTransform(effectBone) : null;
        // Falls back to the ragdoll root when there is no humanoid Animator or no such bone.
        Transform parent = bone != null ? bone : ragdoll.transform;

        GameObject obj = Instantiate(bodyEffectPrefab, parent.position, parent.rotation, parent);
        obj.SetActive(true);

        // A value of 0 or less leaves the effect attached indefinitely.
        if (effectDuration > 0f) Destroy(obj, effectDuration);
    }
}
