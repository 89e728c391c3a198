/*
 * Runs the player death scene as one coroutine. It fades to the colour, shows the motion player
 * and points the third-person camera at it, then shows the attacker and starts the attack while
 * the screen is still dark. It then fades back in and can freeze the pose and switch on the
 * ragdoll, with those delays measured from the attack start. Begin starts the scene, and End stops
 * every coroutine and undoes the fade, the camera values and the shown objects; Awake also runs
 * Hide, so everything starts hidden. While running, Update lets V toggle the illustration and
 * lifts the camera target to follow the chest bone.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// プレイヤーの死亡演出を一箇所にまとめる。
///
/// ステージ側は Begin() を呼ぶだけでよく、何をするかはここに集約される。
/// 流れ: 暗転 → 演出用 Player を出す → 別の人間を出す → 暗転中に攻撃
///       → 明転 → Animator を止めて静止 → ラグドールで崩れる
/// </summary>
public class DeathSequence : MonoBehaviour
{
    [Header("登場するもの")]
    [Tooltip("演出用の Player キャラ")]
    public GameObject motionPlayer;

    [Tooltip("攻撃してくる別の人間")]
    public GameObject attacker;

    [Header("モーション")]
    [Tooltip("演出をまとめる PlayerModeController")]
    public PlayerModeController modeController;

    [Tooltip("攻撃側を操作するための PlayMotionSelecter。演出中だけ有効になる")]
    public PlayMotionSelecter motionSelecter;

    /// <summary>
    /// Assigned in Awake, so the instance that wakes last is the one returned.
    /// </summary>
    public static DeathSequence Instance { get; private set; }

    /// <summary>
    /// 演出中だけ ON にする画像。
    /// V キーで一時的に隠して盤面を見る。
    /// </summary>
    [Header("演出中の画像")]
    [Tooltip("演出に入ったら表示する画像。V で表示 / 非表示を切り替えられる")]
    public GameObject sequenceImage;

    [Tooltip("CG イラストを描いている Image。未指定なら上の画像から探す。モーションごとの絵はここに入る")]
    public Image illustrationImage;

    [Tooltip("CG イラストを出すときのフェード秒数")]
    public float illustrationFadeDuration = 0.5f;

    [Header("演出中のカメラ")]
    [Tooltip("注視点のオフセット。TPSCamera の targetOffset を演出中だけ差し替える")]
    public Vector3 cameraOffset = new Vector3(0f, 1f, 0f);

    [Tooltip("注視点からの距離。TPSCamera の distance を演出中だけ差し替える")]
    public float cameraDistance = 2.5f;

    [Tooltip("下を向ける限界。TPSCamera の maxY を演出中だけ差し替える。大きいほど下を向ける (通常時は 70)")]
    public float cameraMaxY = 85f;

    [Header("フェード")]
    [Tooltip("演出に入る前に暗転させる")]
    public bool useFade = true;

    [Tooltip("暗転にかける秒数")]
    public float fadeOutDuration = 0.5f;

    [Tooltip("明転にかける秒数")]
    public float fadeInDuration = 0.5f;

    [Tooltip("暗転の色")]
    public Color fadeColor = Color.black;

    [Header("待ち時間 (秒)")]
    [Tooltip("暗転後、演出用 Player を出すまで")]
    public float playerShowDelay = 0.5f;

    [Tooltip("演出用 Player を出してから別の人間を出すまで")]
    public float attackerShowDelay = 1f;

    [Tooltip("別の人間を出してから攻撃を始めるまで。暗転中に待つ")]
    public float attackDelay = 1f;

    [Tooltip("攻撃開始から演出用 Player をラグドール化するまで。負なら自動では崩さない")]
    public float ragdollDelay = 0.5f;

    [Tooltip("攻撃開始から演出用 Player の Animator を止めるまで。止めるとその姿勢で固定される。負なら止めない")]
    public float poseFreezeDelay = -1f;

    /// <summary>
    /// Built on first use by EnsureFadeOverlay and reused for every later fade.
    /// </summary>
    Image fadeImage;
    /// <summary>
    /// Found when the motion player appears; TrackChestHeight does nothing while it is null.
    /// </summary>
    Transform chestBone;

    bool running;
    /// <summary>
    /// True from the first FocusCamera until the next RestoreCamera, which keeps the saved values
    /// from being overwritten by the overriding ones.
    /// </summary>
    bool cameraOverridden;
    Vector3 savedOffset;
    float savedDistance;
    float savedMaxY;
    CanvasGroup illustrationGroup;
    Coroutine illustrationRoutine;
    Coroutine fadeRoutine;

    void Awake()
    {
        Instance = this;
        Hide();
    }

    public void Begin()
    {
        // Stopping first means a second Begin restarts the scene from the dark fade rather than
        // running two sequences over each other.
        StopAllCoroutines();
        running = true;
        // Passing null keeps the current sprite, so the default picture is shown and faded in.
        ShowIllustration(null);
        StartCoroutine(Sequence());
    }

    void Update()
    {
        if (!running) return;

        if (sequenceImage != null && Input.GetKeyDown(KeyCode.V))
        {
            // Hiding is immediate, while showing again goes through ShowIllustration so the image
            // fades back in.
            if (sequenceImage.activeSelf) sequenceImage.SetActive(false);
            else ShowIllustration(null);
        }

        // Runs every frame, so it replaces the offset that FocusCamera set with one that rises and
        // falls with the chest.
        TrackChestHeight();
    }

    /// <summary>
    /// 胸の骨の高さに応じて注視点を持ち上げる。
    /// 横と奥行きは cameraOffset をそのまま渡す。
    /// </summary>
    void TrackChestHeight()
    {
        if (chestBone == null || motionPlayer == null) return;

        TPSCamera tps = PlayerSpawner.Instance != null ? PlayerSpawner.Instance.tpsCamera : null;
        if (tps == null) return;

        // Example: with the chest 1.3 above the root and cameraOffset.y at 1, the target offset y
        // becomes 2.3.
        float heightShift = chestBone.position.y - motionPlayer.transform.position.y;
        tps.targetOffset = new Vector3(cameraOffset.x, cameraOffset.y + heightShift, cameraOffset.z);
    }

    /// <summary>演出を止め、暗転・カメラ・表示を元に戻す</summary>
    public void End()
    {
        StopAllCoroutines();
        running = false;
        chestBone = null;
        // The alpha drops straight to zero with no fade, and only if the overlay has been built.
        SetFadeAlpha(0f);
        // Only the offset, distance and maxY are put back; the camera target and its enabled flag
        // stay as FocusCamera set them.
        RestoreCamera();
        Hide();
    }

    /// <summary>攻撃開始から delay 秒経っていなければ、その分だけ待つ</summary>
    static IEnumerator WaitSinceAttack(float attackTime, float delay)
    {
        // Example: the attack starts at 10.0 with a delay of 0.5; after a 0.5 second fade-in the
        // time is already 10.5, so wait is 0 and nothing more is waited, because fade-in time
        // counts toward the delay.
        float wait = attackTime + delay - Time.time;
        if (wait > 0f) yield return new WaitForSeconds(wait);
    }

    IEnumerator Sequence()
    {
        // Yielding the IEnumerator makes the sequence wait until the fade has finished.
        yield return Fade(0f, 1f, fadeOutDuration);

        yield return new WaitForSeconds(playerShowDelay);
        if (motionPlayer != null)
        {
            motionPlayer.SetActive(true);
            Animator anim = motionPlayer.GetComponentInChildren<Animator>();
            // Null when there is no Animator or the chest is not mapped, and then the camera keeps
            // the fixed offset.
            chestBone = anim != null ? anim.GetBoneTransform(HumanBodyBones.Chest) : null;
            FocusCamera(motionPlayer.transform);
        }

        yield return new WaitForSeconds(attackerShowDelay);
        if (attacker != null) attacker.SetActive(true);

        yield return new WaitForSeconds(attackDelay);
        Attack();
        // Recorded before the fade-in, so the later delays count from the attack and not from the
        // end of the fade.
        float attackTime = Time.time;

        // モーション操作は明転が終わってから有効にする
        yield return Fade(1f, 0f, fadeInDuration);
        if (motionSelecter != null) motionSelecter.enabled = true;

        // With the default of -1 this step is skipped and the Animator keeps playing.
        if (poseFreezeDelay >= 0f)
        {
            yield return WaitSinceAttack(attackTime, poseFreezeDelay);
            FreezeMotionPlayerPose();
        }

        if (ragdollDelay < 0f) yield break;
        yield return WaitSinceAttack(attackTime, ragdollDelay);
        RagdollMotionPlayer();
    }

    /// <summary>
    /// 演出用 Player を、いま攻撃を受けている姿勢で固定する。
    /// Animator を止めたあと、BoneSway があればその姿勢を取り込み直させる。
    /// </summary>
    public void FreezeMotionPlayerPose()
    {
        if (motionPlayer == null) return;

        Animator anim = motionPlayer.GetComponentInChildren<Animator>();
        // Disabling the Animator leaves the bones where the last evaluated frame put them, and
        // that is the pose that is held.
        if (anim != null) anim.enabled = false;

        BoneSway sway = motionPlayer.GetComponentInChildren<BoneSway>();
        if (sway != null) sway.Recapture();
    }

    /// <summary>演出用 Player をラグドール化して崩す</summary>
    public void RagdollMotionPlayer()
    {
        if (motionPlayer == null) return;

        PlayerRagdoll ragdoll = motionPlayer.GetComponentInChildren<PlayerRagdoll>();
        if (ragdoll != null) ragdoll.Activate(true);
    }

    /// <summary>
    /// 演出中はカメラを演出用 Player に向ける。
    /// Main Camera に RagdollCamera が付いていれば外し、
    /// TPSCamera の対象と視点を演出用に差し替える (元の値は一度だけ保存する)。
    /// TPSCamera が無いシーンでは何もしない。
    /// </summary>
    void FocusCamera(Transform target)
    {
        if (target == null) return;

        // RagdollCamera が付いていれば外し、カメラの位置と向きを戻す
        if (Camera.main != null)
        {
            RagdollCamera rc = Camera.main.GetComponent<RagdollCamera>();
            if (rc != null)
            {
                // Disabled before Destroy so it stops moving the camera right away, since Destroy
                // only takes effect later in the frame.
                rc.enabled = false;
                Destroy(rc);
            }
            // Zeroing the local position and rotation clears whatever the removed component left
            // on the camera relative to its parent.
            Camera.main.transform.localPosition = Vector3.zero;
            Camera.main.transform.localRotation = Quaternion.identity;
        }

        TPSCamera tps = PlayerSpawner.Instance != null ? PlayerSpawner.Instance.tpsCamera : null;
        if (tps == null) return;

        // Only the first override saves values; otherwise a repeated Begin would store the scene's
        // own values as the originals.
        if (!cameraOverridden)
        {
            savedOffset = tps.targetOffset;
            savedDistance = tps.distance;
            savedMaxY = tps.maxY;
            cameraOverridden = true;
        }

        tps.enabled = true;
        tps.target = target;
        tps.targetOffset = cameraOffset;
        tps.distance = cameraDistance;
        tps.maxY = cameraMaxY;
    }

    /// <summary>カメラの視点を元に戻す</summary>
    void RestoreCamera()
    {
        if (!cameraOverridden) return;
        // Cleared before the TPSCamera lookup, so a missing camera still ends the override.
        cameraOverridden = false;

        TPSCamera tps = PlayerSpawner.Instance != null ? PlayerSpawner.Instance.tpsCamera : null;
        if (tps == null) return;

        tps.targetOffset = savedOffset;
        tps.distance = savedDistance;
        tps.maxY = savedMaxY;
    }

    /// <summary>
    /// CG イラストを表示する (フェードイン付き)。
    /// 画像の出し入れはここに集約し、ステージ側はこれを呼ぶだけにする。
    /// sprite を渡すと、既定の絵の代わりにその絵へ差し替える (モーションごとの絵出し用)。
    /// </summary>
    public void ShowIllustration(Sprite sprite)
    {
        if (sequenceImage == null) return;

        if (illustrationImage == null)
        {
            // The search includes inactive children because sequenceImage may still be hidden; the
            // result is kept in the field.
            illustrationImage = sequenceImage.GetComponentInChildren<Image>(true);
        }

        if (sprite != null && illustrationImage != null)
        {
            illustrationImage.sprite = sprite;
        }

        sequenceImage.SetActive(true);

        if (illustrationGroup == null)
        {
            illustrationGroup = sequenceImage.GetComponent<CanvasGroup>();
            // A CanvasGroup is added when missing so that the whole image tree can fade through a
            // single alpha.
            if (illustrationGroup == null) illustrationGroup = sequenceImage.AddComponent<CanvasGroup>();
        }

        // Stopping the previous fade-in keeps two routines from writing alpha at the same time.
        if (illustrationRoutine != null) StopCoroutine(illustrationRoutine);
        illustrationRoutine = StartCoroutine(FadeIllustrationIn());
    }

    IEnumerator FadeIllustrationIn()
    {
        if (illustrationFadeDuration <= 0f)
        {
            illustrationGroup.alpha = 1f;
            yield break;
        }

        // Example: with 0.5 seconds, alpha starts at 0, is about 0.03 after a 1/60 second frame,
        // and is set to exactly 1 once t passes 0.5.
        for (float t = 0f; t < illustrationFadeDuration; t += Time.deltaTime)
        {
            illustrationGroup.alpha = t / illustrationFadeDuration;
            yield return null;
        }
        illustrationGroup.alpha = 1f;
    }

    /// <summary>暗転を始める (待たない)。演出の区切りで呼ぶ</summary>
    public void FadeOut()
    {
        StartFade(1f, fadeOutDuration);
    }

    /// <summary>明転を始める (待たない)</summary>
    public void FadeIn()
    {
        StartFade(0f, fadeInDuration);
    }

    void StartFade(float to, float duration)
    {
        if (fadeRoutine != null) StopCoroutine(fadeRoutine);
        // Starting from the current alpha lets a FadeIn called during a fade-out continue from the
        // partly dark level instead of jumping.
        float from = fadeImage != null ? fadeImage.color.a : 0f;
        fadeRoutine = StartCoroutine(Fade(from, to, duration));
    }

    /// <summary>
    /// 暗転用の全画面画像を、最前面の Canvas に自分で作る。
    /// 一度作ったら作り直さない。
    /// </summary>
    void EnsureFadeOverlay()
    {
        if (fadeImage != null) return;

        GameObject canvasObject = new GameObject("DeathSequenceFade");
        canvasObject.transform.SetParent(transform, false);

        Canvas canvas = canvasObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 32760;

        GameObject imageObject = new GameObject("Image");
        imageObject.transform.SetParent(canvasObject.transform, false);

        fadeImage = imageObject.AddComponent<Image>();
        // Not a raycast target, so the overlay never blocks clicks on UI beneath it.
        fadeImage.raycastTarget = false;

        RectTransform rect = fadeImage.rectTransform;
        // Anchors at both corners with zero offsets stretch the image over the whole screen.
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;

        SetFadeAlpha(0f);
    }

    void SetFadeAlpha(float alpha)
    {
        if (fadeImage == null) return;
        Color c = fadeColor;
        // Only the alpha of fadeColor is replaced, clamped to 0..1.
        c.a = Mathf.Clamp01(alpha);
        fadeImage.color = c;
    }

    IEnumerator Fade(float from, float to, float duration)
    {
        // With fading off or a zero duration the end alpha is applied at once, which does nothing
        // if the overlay was never built.
        if (!useFade || duration <= 0f)
        {
            SetFadeAlpha(to);
            yield break;
        }

        EnsureFadeOverlay();

        // Steps by real frame time, so a slow frame jumps ahead, and the set after the loop
        // guarantees the exact end value.
        for (float t = 0f; t < duration; t += Time.deltaTime)
        {
            SetFadeAlpha(Mathf.Lerp(from, to, t / duration));
            yield return null;
        }
        SetFadeAlpha(to);
    }

    /// <summary>解放済みの最後のモーションで攻撃を始める</summary>
    void Attack()
    {
        if (modeController == null || modeController.aIController == null) return;

        modeController.aIController.AttackEFReSet();
        modeController.WaterReSet();

        AIController.Motion[] motions = modeController.aIController.motions;
        int unlocked = motions != null ? PlayMotionSelecter.UnlockedCount(motions.Length) : 0;
        // Example: 3 unlocked motions select index 2, while 0 or 1 unlocked select index 0.
        int lastUnlocked = Mathf.Max(unlocked - 1, 0);
        // The selector gets the same index, so its current motion matches the attack started here.
        if (motionSelecter != null) motionSelecter.MotionNum = lastUnlocked;
        modeController.aIController.AttackSet(modeController, lastUnlocked);
    }

    void Hide()
    {
        // Disabled here and enabled again only after the fade-in in Sequence, so motion control is
        // off outside that window.
        if (motionSelecter != null) motionSelecter.enabled = false;

        if (modeController != null && modeController.aIController != null)
        {
            modeController.aIController.HideSubCharacter();
        }

        if (sequenceImage != null) sequenceImage.SetActive(false);
        if (attacker != null) attacker.SetActive(false);
        if (motionPlayer != null) motionPlayer.SetActive(false);
    }
}
