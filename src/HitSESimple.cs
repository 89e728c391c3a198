/*
 * Plays a randomly picked clip from clips whenever a collision or trigger contact begins with an
 * object tagged targetTag, and varies pitch and volume a little on each hit. If no AudioSource is
 * assigned, Awake uses the one on this object.
 */
using UnityEngine;

public class HitSESimple : MonoBehaviour
{
    [Header("Audio")]
    public AudioSource audioSource;
    [Tooltip("鳴らす効果音。複数入れるとランダムに選ぶ")]
    public AudioClip[] clips;

    public float volume = 1f;
    public float pitch = 1f;

    [Header("SE設定")]
    [Tooltip("反応するタグ")]
    public string targetTag = "Floor";

    private void Awake()
    {
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.collider.CompareTag(targetTag))
        {
            Play();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag(targetTag))
        {
            Play();
        }
    }

    private void Play()
    {
        if (clips == null || clips.Length == 0 || audioSource == null)
        {
            return;
        }

        // The int overload of Random.Range excludes its upper bound, so the index stays within 0
        // to Length - 1.
        AudioClip clip = clips[Random.Range(0, clips.Length)];
        if (clip == null)
        {
            return;
        }
        // Volume is spread by a fifth of itself either way and pitch by 0.15: volume 1 and pitch 1
        // give ranges of 0.8 to 1.2 and 0.85 to 1.15.
        float step = volume / 5;
        audioSource.pitch = Random.Range(pitch - 0.15f, pitch + 0.15f);
        audioSource.volume = Random.Range(volume - step, volume + step);
        audioSource.PlayOneShot(clip);
    }
}
