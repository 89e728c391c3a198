/*
 * Plays hit sounds from trigger contacts. OnTriggerEnter checks the entering collider's tag
 * against EnemyTag, TagName and TagName2, and each match calls PlaySE. One collider can match
 * several fields and play several sounds. PlaySE randomizes pitch and volume around the base
 * values captured in OnEnable, plays SE or SE2, and optionally spawns EF at the contact point.
 * OneObj or ThreeObj can also schedule the parent object for destruction.
 */
using UnityEngine;

/// <summary>
/// 当たり判定SE再生　：トリガースクリプト
/// </summary>
public class HitSEController : MonoBehaviour
{
    /// <summary>
    /// When set, the first sound schedules the parent object for destruction.
    /// </summary>
    public bool OneObj;
    /// <summary>
    /// When set, the parent object is destroyed once PlaySE has run three times.
    /// </summary>
    public bool ThreeObj;
    /// <summary>
    /// Counts PlaySE calls while ThreeObj is set. It is never reset, so the count carries over if
    /// the component is disabled and re-enabled.
    /// </summary>
    int DellCount;
    public AudioSource audioSource;

    public GameObject EF;

    public AudioClip SE;
    public AudioClip SE2;

    public string TagName;
    public string TagName2;

    public string EnemyTag;
    public GameObject EnemyHitEF;

    /// <summary>
    /// Base values are captured once per enable because PlaySE overwrites audioSource.pitch and
    /// volume. Reading them again each hit would let the random offsets add up over time.
    /// </summary>
    float Pitch;
    float Volume;

    private void OnEnable()
    {
        Pitch = audioSource.pitch;
        Volume = audioSource.volume;
    }

    void OnTriggerEnter(Collider other)
    {
        if (EnemyTag != string.Empty)
        {
            if (other.gameObject.CompareTag(EnemyTag))
            {
                PlaySE(other, 1);

                if (EnemyHitEF)
                {
                    // The point on the other collider's bounds nearest to this object, used as the
                    // spot where the effect spawns.
                    var point = other.ClosestPointOnBounds(transform.position);
                    GameObject ef = Instantiate(EnemyHitEF.gameObject, point, Quaternion.identity);
                    ef.SetActive(true);
                    ef.transform.parent = null;
                    audioSource.transform.parent = null;
                    Destroy(ef, 5.0f);
                }
            }
        }

        if (TagName != string.Empty)
        {
            if (other.gameObject.CompareTag(TagName))
            {
                PlaySE(other, 1);
            }
        }

        if (TagName2 != string.Empty)
            if (other.gameObject.CompareTag(TagName2))
            {
                // Type 2 prefers SE2 and falls back to SE inside PlaySE.
                PlaySE(other, 2);
            }
    }

    void PlaySE(Collider other, int type)
    {
        var point = other.ClosestPointOnBounds(transform.position);

        // Float Random.Range includes both ends. With a base pitch of 1 the result is 0.8 to 1.25;
        // with a base volume of 0.5 it is 0.4 to 0.62.
        audioSource.pitch = Random.Range(Pitch - 0.2f, Pitch + 0.25f);
        audioSource.volume = Random.Range(Volume - 0.1f, Volume + 0.12f);

        if (type == 1)
        {
            audioSource.PlayOneShot(SE);

        }
        else if (type == 2)
        {
            if (SE2)
            {
                audioSource.PlayOneShot(SE2);
            }
            else
            {          
                audioSource.PlayOneShot(SE);
            }
        }

        if (OneObj)
        {
            audioSource.transform.parent = null;
            // The audio object is detached and kept for 5 seconds, so its one-shot can finish
            // after the parent is destroyed 0.1 seconds later.
            Destroy(audioSource.gameObject, 5.0f);
            // This line needs this object to have a parent transform.
            Destroy(this.gameObject.transform.parent.gameObject, 0.1f);
        }

        if (ThreeObj)
        {
            DellCount ++;

            // The third PlaySE call may come from one collider matching two tags plus a later hit,
            // because every call is counted.
            if(DellCount >= 3 )
            {
                audioSource.transform.parent = null;
                Destroy(audioSource.gameObject, 5.0f);
                Destroy(this.gameObject.transform.parent.gameObject, 0.1f);
            }
        }

        if (EF)
        {
            GameObject Ef = Instantiate(EF.gameObject, point, Quaternion.identity);
            if (Ef)
            {
                Ef.SetActive(true);
                // Each spawned effect copy removes itself after 6 seconds.
                Destroy(Ef, 6.0f);
            }
        }
    }
}
