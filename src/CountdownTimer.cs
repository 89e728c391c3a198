/*
 * Counts a time down from duration each frame while running and writes it as mm:ss to an optional
 * Text label. When it reaches zero it stops and switches off every object in deactivateOnFinish.
 * Restart resets the time and switches on every object in activateOnRestart. Awake primes the time
 * and the label, so the first frame already shows the full duration.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// シーン開始から何秒かを数えるカウントダウン。
/// 0 になったら deactivateOnFinish のオブジェクトを OFF にし、
/// Restart() で数え直すときは activateOnRestart のオブジェクトを ON にする。
/// ステージ固有ロジックに依存しないので、どのシーンでも同じものを使い回せる。
/// </summary>
public class CountdownTimer : MonoBehaviour
{
    [Header("Countdown")]
    [Tooltip("カウントダウンの秒数")]
    public float duration = 60f;

    [Tooltip("シーン開始と同時に数え始める")]
    public bool startOnAwake = true;

    [Header("UI")]
    public Text label;

    [Header("On Finish")]
    [Tooltip("カウントが 0 になったら OFF にするオブジェクト")]
    public List<GameObject> deactivateOnFinish = new List<GameObject>();

    [Header("On Restart")]
    [Tooltip("カウント再開時に ON にするオブジェクト")]
    public List<GameObject> activateOnRestart = new List<GameObject>();

    float remaining;
    bool running;

    /// <summary>残り時間 (秒)。外から見るための読み取り口</summary>
    public float Remaining => remaining;

    /// <summary>計測中かどうか</summary>
    public bool IsRunning => running;

    /// <summary>
    /// Set in Awake, so with several timers in a scene this returns the one that woke last.
    /// </summary>
    public static CountdownTimer Instance { get; private set; }

    void Awake()
    {
        Instance = this;
        remaining = duration;
        running = startOnAwake;
        UpdateLabel();
    }

    /// <summary>カウントを最初からやり直し、オブジェクトも元に戻す</summary>
    public void Restart()
    {
        remaining = duration;
        running = true;
        SetActive(activateOnRestart, true);
        UpdateLabel();
    }

    void Update()
    {
        if (!running) return;

        remaining -= Time.deltaTime;
        // Clamping to zero keeps the label from going negative, and clearing running makes this
        // finish branch run only once.
        if (remaining <= 0f)
        {
            remaining = 0f;
            running = false;
            SetActive(deactivateOnFinish, false);
        }
        UpdateLabel();
    }

    static void SetActive(List<GameObject> targets, bool active)
    {
        foreach (var target in targets)
        {
            if (target != null) target.SetActive(active);
        }
    }

    void UpdateLabel()
    {
        if (label == null) return;
        // Both parts are truncated: 75.9 seconds gives 1 and 15, shown as "01:15", and 0.4 seconds
        // already shows "00:00".
        int minutes = (int)(remaining / 60f);
        int seconds = (int)(remaining % 60f);
        label.text = $"{minutes:00}:{seconds:00}";
    }
}
