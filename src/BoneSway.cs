/*
 * Rocks each listed bone about its local z axis around a stored local rotation, by angle times
 * sin(Time.time times speed) degrees, in LateUpdate so it follows the animation pass; Start stores
 * the pose once and Recapture stores it again.
 */
using UnityEngine;

// 骨を、取り込んだ姿勢を中心に揺らす。
// Animator を止めたあとは Recapture() でその姿勢を取り込み直す。
public class BoneSway : MonoBehaviour
{
    [Tooltip("揺らす骨")]
    public Transform[] bones;

    [Tooltip("揺れの大きさ (度)")]
    public float angle = 5f;

    [Tooltip("揺れの速さ")]
    public float speed = 1f;

    Quaternion[] pose;

    void Start()
    {
        Recapture();
    }

    /// <summary>いまの姿勢 (各骨のローカル回転) を取り込み直す</summary>
    public void Recapture()
    {
        pose = new Quaternion[bones.Length];
        for (int i = 0; i < bones.Length; i++)
        {
            if (bones[i] != null) pose[i] = bones[i].localRotation;
        }
    }

    void LateUpdate()
    {
        if (pose == null) return;

        float sway = Mathf.Sin(Time.time * speed) * angle;
        // Bones added to the array after Recapture are skipped, since pose keeps its old length.
        for (int i = 0; i < bones.Length && i < pose.Length; i++)
        {
            if (bones[i] != null) bones[i].localRotation = pose[i] * Quaternion.Euler(0f, 0f, sway);
        }
    }
}
