/*
 * When a Player-tagged collider enters this trigger, sets TargetObj active or inactive according
 * to isActive and plays SE once through this object's AudioSource.
 */
using UnityEngine;

public class ObjSwitcher : MonoBehaviour
{
    public GameObject TargetObj;
    public bool isActive;
    private AudioSource audioSource;
    public AudioClip SE;

    void Start()
    {
        audioSource = gameObject.GetComponent<AudioSource>();
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            TargetObj.SetActive(isActive);
            audioSource.PlayOneShot(SE);
        }
    }
}
