/*
 * Plays a random floor clip with slightly varied pitch and volume whenever this object collides
 * with, or enters, a collider tagged Floor.
 */
using UnityEngine;

public class FootSESimple : MonoBehaviour
{
    [Header("Audio")]
    public AudioSource audioSource;

    [Header("SE設定")]
    public AudioClip[] floorClips;

    public float volume = 1f;
    public float pitch = 1f;

    void Awake()
    {
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (collision.collider.CompareTag("Floor"))
        {
            Play();
        }
    }
    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Floor"))
        {
            Debug.Log("FloorHit");
            Play();
        }
    }

    void Play()
    {
        if (floorClips == null || floorClips.Length == 0 || audioSource == null)
            return;

        AudioClip clip = floorClips[Random.Range(0, floorClips.Length)];

        if (clip == null) return;

        // Example: volume 1 gives a step of 0.2, so volume is drawn from 0.8 to 1.2 and pitch from
        // 0.85 to 1.15.
        float step = volume/5;
        audioSource.pitch = Random.Range(pitch - 0.15f, pitch + 0.15f);
        audioSource.volume = Random.Range(volume - step, volume + step);

        audioSource.PlayOneShot(clip);
    }
}
