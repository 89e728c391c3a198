/*
 * Drives one VRM blend shape toward random weights. Whenever the timer runs out, Update picks a
 * new target between minWeight and maxWeight and a new wait between minInterval and maxInterval.
 * Every frame it eases the current weight toward the target and writes it to the proxy.
 */
using UnityEngine;
using VRM;

/// <summary>
/// 口の開き具合を一定間隔で乱数に合わせて変える
/// </summary>
public class RandomFaceMotion : MonoBehaviour
{
    [Header("開き具合")]
    [Tooltip("動かす表情。口なら A / I / U / E / O")]
    public BlendShapePreset preset = BlendShapePreset.A;
    [Range(0f, 1f)] public float minWeight = 0f;
    [Range(0f, 1f)] public float maxWeight = 1f;

    [Header("切り替え間隔 (秒)")]
    public float minInterval = 0.1f;
    public float maxInterval = 0.5f;

    [Tooltip("目標の開き具合へ変化する速さ")]
    public float speed = 8f;

    private VRMBlendShapeProxy proxy;
    private BlendShapeKey key;
    private float target;
    private float current;
    private float timer;

    void Awake()
    {
        proxy = GetComponentInChildren<VRMBlendShapeProxy>();
        key = BlendShapeKey.CreateFromPreset(preset);
        if (proxy == null)
            Debug.LogWarning("[RandomFaceMotion] VRMBlendShapeProxy が見つかりません。", this);
    }

    void OnEnable()
    {
        current = 0f;
        target = 0f;
        // A zero timer makes the first Update pick a target at once, and re-enabling restarts the
        // motion from weight 0.
        timer = 0f;
    }

    void Update()
    {
        if (proxy == null) return;

        timer -= Time.deltaTime;
        if (timer <= 0f)
        {
            target = Random.Range(minWeight, maxWeight);
            timer = Random.Range(minInterval, maxInterval);
        }

        // At speed 8 and 60 fps, each frame covers about 13 percent of the remaining gap.
        current = Mathf.Lerp(current, target, Time.deltaTime * speed);
        proxy.ImmediatelySetValue(key, current);
    }
}
