/*
 * Keyboard viewer for AIController motions. Each frame, A/D cycles MotionNum within the unlocked
 * range, holding W/S changes the attack Animator speed, and M toggles melt. Space starts a timed
 * sequence: fade out, then Play after 0.5 s clears effects and plays the motion, then CameraON
 * after another second fades in and accepts Space again. The isplay flag blocks a second Space
 * press until CameraON runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayMotionSelecter : MonoBehaviour
{
    public PlayerModeController P_Con;

    public int MotionNum;

    public Text MotionText;

    bool _melt = false;

    public GameObject MeltUI;

    [Tooltip("Melt で透明にするマテリアル")]
    public MeltMaterial meltMaterial;

    /// <summary>
    /// True while Space may start a new playback; OnEnable sets it back to true.
    /// </summary>
    bool isplay = true;

    void OnEnable()
    {
        isplay = true;
    }

    // Update is called once per frame
    void Update()
    {
        MotionChange();
        MeltChange();

        if (isplay)
        {
            if (Input.GetKeyDown(KeyCode.Space))
            {
                isplay = false;
                DeathSequence.Instance?.FadeOut();
                // Play and CameraON are called by name through Invoke, so renaming either method
                // breaks the sequence.
                Invoke("Play", 0.5f);
             }
        }


    }

    void MeltChange()
    {
        if (Input.GetKeyDown(KeyCode.M))
        {

            if (_melt == false)
            {
                _melt = true;
            }
            else
            if (_melt == true)
            {
                _melt = false;
            }

            // The UI flag and the material transparency are switched together, so they stay in
            // sync.
            MeltUI.SetActive(_melt);

            if (meltMaterial != null)
            {
                meltMaterial.SetMelt(_melt);
            }
        }
    }

    void Play()
    {
        P_Con.aIController.AttackEFReSet();
        P_Con.WaterReSet();
        // The old effects and water objects are cleared before the new motion starts.
        P_Con.aIController.AttackSet(P_Con, MotionNum);
        Invoke("CameraON", 1.0f);
    }

    void CameraON()
    {
        DeathSequence.Instance?.FadeIn();
        isplay = true;
    }

    /// <summary>
    /// モーション番号： ＊ストーリーの進行度に応じて選べる範囲が変化
    /// </summary>
    void MotionChange()
    {
        var motions = (P_Con != null && P_Con.aIController != null)
            ? P_Con.aIController.motions
            : null;
        if (motions == null || motions.Length == 0) return;

        // Example with 5 motions and CurrentStage 2: UnlockedCount gives 2, so max is 1. A stored
        // MotionNum of 3 becomes 1, and D from 1 wraps to 0.
        int max = UnlockedCount(motions.Length) - 1;
        MotionNum = Mathf.Clamp(MotionNum, 0, max);

        if (Input.GetKeyDown(KeyCode.A))
        {
            MotionNum--;
            if (MotionNum < 0)
            {
                MotionNum = max;
            }
        }
        else if (Input.GetKeyDown(KeyCode.D))
        {
            MotionNum++;
            if (MotionNum > max)
            {
                MotionNum = 0;
            }
        }

        var attackAnim = P_Con.aIController.AttackAnim;
        float speed = attackAnim.speed;
        // The speed changes by 0.01 each frame while a key is held, so the rate depends on frame
        // rate. The check runs before the change, so speed can end just past the limits, near 2.51
        // or 0.59.
        if (Input.GetKey(KeyCode.W))
        {
            if (speed < 2.5f)
            {
                attackAnim.speed += 0.01f;
            }
        }
        else
        if (Input.GetKey(KeyCode.S))
        {
            if (speed > 0.6f)
            {
                attackAnim.speed -= 0.01f;
            }
        }

        if (MotionText != null)
            MotionText.text = motions[Mathf.Clamp(MotionNum, 0, max)].stateName;
    }

    /// <summary>現在のストーリー段階で選んでいいモーションの数（最低 1）</summary>
    public static int UnlockedCount(int motionCount)
    {
        if (motionCount <= 0) return 0;
        // The count is at least 1 and at most motionCount. Stage 0 with 4 motions gives 1, and
        // stage 10 gives 4.
        return Mathf.Clamp(StageSpawnTrigger.CurrentStage, 1, motionCount);
    }
}
