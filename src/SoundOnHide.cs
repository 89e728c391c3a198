/*
 * Plays one clip through a separate AudioSource each time this component is disabled, including
 * when its GameObject is deactivated.
 */
using UnityEngine;

// このオブジェクトが見えなくなった (無効になった) 瞬間に、指定した効果音を鳴らす。
public class SoundOnHide : MonoBehaviour
{
    [Tooltip("鳴らす AudioSource (このオブジェクトの外に置く)")]
    public AudioSource audioSource;
    [Tooltip("鳴らす効果音")]
    public AudioClip clip;

    // 見えなくなった = 無効になった瞬間
    void OnDisable()
    {
        if (audioSource == null || clip == null) return;
        audioSource.PlayOneShot(clip);
    }
}
