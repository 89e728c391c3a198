/*
 * Tracks the dead state and turns a held F or R key into retry actions. SetDead raises a static
 * death count, shows the panel and prompts, and hides the PlayerController's operation UI;
 * ResetDead clears all of this. While the player is dead, Update fills a gauge as a key is held
 * for holdDuration seconds, then fires Trigger once per press. The first F starts the death
 * sequence; a later F, or R, asks PlayerSpawner to respawn. R is offered only from the second
 * death on, and only before the sequence has started.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class PlayerRetryManager : MonoBehaviour
{
    public static PlayerRetryManager Instance { get; private set; }

    public GameObject deathPanel;

    [Header("キー表示")]
    [Tooltip("F の表示。死亡中は常に出す")]
    public GameObject fPrompt;
    [Tooltip("R の表示。2 回目以降の死亡でのみ出す")]
    public GameObject rPrompt;

    [Header("ゲージ")]
    [Tooltip("F の長押しゲージ")]
    [FormerlySerializedAs("gaugeImage")]
    public Image fGauge;
    [Tooltip("R の長押しゲージ")]
    public Image rGauge;

    public float holdDuration = 1.25f;

    /// <summary>
    /// Static, so the count is shared by every instance of this component; nothing here lowers it.
    /// </summary>
    static int deathCount = 0;
    bool isDead = false;
    bool sequenceStarted = false;
    bool waitingRelease = false;
    float holdTime = 0f;
    KeyCode heldKey = KeyCode.None;

    public bool IsDead => isDead;

    /// <summary>
    /// SetDead increments deathCount before reading this, so the first death sees a count of 1.
    /// </summary>
    bool IsFirstDeath => deathCount <= 1;

    // 初回の死亡と、演出を始めた後はスキップを使わせない
    bool CanUseSkip => !IsFirstDeath && !sequenceStarted;

    void Awake()
    {
        // Detached to the scene root, so it no longer follows, or is destroyed with, its former
        // parent.
        Instance = this;
        transform.SetParent(null);

        if (deathPanel != null)
            deathPanel.SetActive(false);
    }

    public void SetDead()
    {
        deathCount++;
        isDead = true;
        // Clearing the hold state means a key still held from before the death starts timing from
        // zero.
        sequenceStarted = false;
        waitingRelease = false;
        holdTime = 0f;
        heldKey = KeyCode.None;

        if (deathPanel != null)
            deathPanel.SetActive(true);

        // 死亡後に操作パネルを隠す。ラグドール化したら動かせないから
        var pc = GetComponent<PlayerController>();
        if (pc != null && pc.operationUI != null)
            pc.operationUI.SetActive(false);

        // F は常に出す。R は 2 回目以降のみ
        if (fPrompt != null) fPrompt.SetActive(true);
        if (rPrompt != null) rPrompt.SetActive(CanUseSkip);
        ClearGauges();
    }

    public void ResetDead()
    {
        isDead = false;
        sequenceStarted = false;
        waitingRelease = false;
        holdTime = 0f;
        heldKey = KeyCode.None;

        if (deathPanel != null)
            deathPanel.SetActive(false);

        if (fPrompt != null) fPrompt.SetActive(false);
        if (rPrompt != null) rPrompt.SetActive(false);
        ClearGauges();
    }

    void Update()
    {
        if (!isDead) return;

        // どちらのキーを押しているか。R は 2 回目以降のみ押せる
        KeyCode current = KeyCode.None;
        // F is checked first, so when both keys are held, F wins.
        if (Input.GetKey(KeyCode.F))
            current = KeyCode.F;
        else if (CanUseSkip && Input.GetKey(KeyCode.R))
            current = KeyCode.R;

        // Only releasing every key clears waitingRelease, which is what allows the next trigger.
        if (current == KeyCode.None)
        {
            heldKey = KeyCode.None;
            waitingRelease = false;
            holdTime = 0f;
            ClearGauges();
            return;
        }

        // After a trigger, input is ignored until all keys are up, so one long press fires only
        // once.
        if (waitingRelease) return;

        // Switching to the other key restarts the hold from zero.
        if (current != heldKey)
        {
            heldKey = current;
            holdTime = 0f;
        }

        holdTime += Time.deltaTime;
        // Example: with holdDuration 1.25 and 0.5 s held, the gauge shows 0.4. SetGauge clamps the
        // overshoot on the final frame.
        SetGauge(current, holdTime / holdDuration);

        if (holdTime < holdDuration) return;

        holdTime = 0f;
        waitingRelease = true;
        ClearGauges();
        Trigger(current);
    }

    void Trigger(KeyCode key)
    {
        if (key == KeyCode.F)
        {
            // The first completed F after a death starts the sequence; any F after that respawns.
            if (!sequenceStarted)
                StartSequence();
            else
                PlayerSpawner.Instance?.Spawn();
            return;
        }

        if (key == KeyCode.R)
            PlayerSpawner.Instance?.Spawn();
    }

    void StartSequence()
    {
        if (sequenceStarted) return;
        sequenceStarted = true;

        // 演出中は R を隠す。押しても何も起きないプロンプトを出し続けない
        if (rPrompt != null) rPrompt.SetActive(false);
        if (rGauge != null) rGauge.fillAmount = 0f;

        DeathSequence.Instance?.Begin();
    }

    void SetGauge(KeyCode key, float value)
    {
        float v = Mathf.Clamp01(value);
        // Only the held key's gauge is filled; the other gauge is zeroed.
        if (fGauge != null) fGauge.fillAmount = key == KeyCode.F ? v : 0f;
        if (rGauge != null) rGauge.fillAmount = key == KeyCode.R ? v : 0f;
    }

    void ClearGauges()
    {
        if (fGauge != null) fGauge.fillAmount = 0f;
        if (rGauge != null) rGauge.fillAmount = 0f;
    }
}
