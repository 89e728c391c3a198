/*
 * Applies one entry of the motions list to the scene. AttackSet turns a motion number into an
 * entry, shows or hides the sub character, passes the entry's sprite to DeathSequence.Instance,
 * and then restarts the entry's Animator state. AttackEFReSet and HideSubCharacter only deactivate
 * objects. PlayMotionSelecter calls AttackEFReSet before AttackSet, so the old effects are cleared
 * before the new motion starts.
 */
using UnityEngine;

public class AIController : MonoBehaviour
{
    [Tooltip("攻撃モーションを再生する Animator")]
    public Animator AttackAnim;
    [Tooltip("モーションの一覧。並び順がモーション番号になる")]
    public Motion[] motions;
    [Tooltip("サブキャラ (3 人目)。モーションごとに出し分ける")]
    public GameObject subCharacter;
    [Tooltip("攻撃中に出すエフェクト。AttackEFReSet() で全て消す")]
    public GameObject[] attackEffects;

    [System.Serializable]
    public class Motion
    {
        [Tooltip("Animator の状態名")]
        public string stateName;
        [Tooltip("このモーションでサブキャラ (3 人目) を出す")]
        public bool showSubCharacter;
        [Tooltip("このモーションで出す CG イラスト。空ならそのままにする")]
        public Sprite illustration;
    }

    /// <summary>攻撃中に出していたエフェクトを全て消す</summary>
    public void AttackEFReSet()
    {
        if (attackEffects == null) return;
        foreach (var ef in attackEffects)
        {
            if (ef != null) ef.SetActive(false);
        }
    }

    /// <summary>
    /// モーション番号に応じて Animator を再生する
    /// サブキャラの表示 / 非表示と CG イラストもモーションに合わせて切り替える
    /// </summary>
    public void AttackSet(PlayerModeController player, int motionNum)
    {
        if (motions == null || motions.Length == 0) return;

        // Out-of-range numbers pick the nearest end of the list instead of failing. With 4
        // motions, 7 plays index 3 and -1 plays index 0.
        int index = Mathf.Clamp(motionNum, 0, motions.Length - 1);
        var motion = motions[index];
        if (motion == null) return;

        if (subCharacter != null)
            subCharacter.SetActive(motion.showSubCharacter);

        DeathSequence.Instance?.ShowIllustration(motion.illustration);

        // The sub character and the illustration are already switched at this point, so an entry
        // without a state name still changes them.
        if (AttackAnim == null || string.IsNullOrEmpty(motion.stateName)) return;

        // Layer 0 at normalized time 0 restarts the state from its first frame, even when it is
        // already playing.
        AttackAnim.Play(motion.stateName, 0, 0f);
    }

    /// <summary>サブキャラを非表示にする</summary>
    public void HideSubCharacter()
    {
        if (subCharacter != null) subCharacter.SetActive(false);
    }
}
