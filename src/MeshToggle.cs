/*
 * Blinks this object's Renderer, keeping it shown for onSeconds and hidden for offSeconds, and
 * plays SE through the object's AudioSource each time it turns visible. OnEnable restarts the
 * cycle in the state set by startHidden.
 */
using UnityEngine;

public class MeshToggle : MonoBehaviour
{
    [Tooltip("表示しておく秒数")]
    public float onSeconds = 1f;

    [Tooltip("非表示にしておく秒数")]
    public float offSeconds = 1f;

    [Tooltip("非表示の状態から始める")]
    public bool startHidden;

    private Renderer meshRenderer;
    private float timer;
    private bool visible;
    private AudioSource audioSource;
    public AudioClip SE;

    private void Awake()
    {
        meshRenderer = GetComponent<Renderer>();
        audioSource = GetComponent<AudioSource>();
    }

    private void OnEnable()
    {
        visible = !startHidden;
        timer = 0f;
        Apply();
    }

    private void Update()
    {
        float interval = visible ? onSeconds : offSeconds;
        // A zero or negative interval freezes the current state; for example, offSeconds 0 leaves
        // the object hidden once it switches off.
        if (interval <= 0f)
        {
            return;
        }

        timer += Time.deltaTime;
        if (timer < interval)
        {
            return;
        }

        // Subtracting keeps the overshoot, so the timing does not drift: with interval 1 and timer
        // 1.03, the next phase starts at 0.03.
        timer -= interval;
        visible = !visible;
        Apply();
    }

    private void Apply()
    {
        if (meshRenderer != null)
        {
            meshRenderer.enabled = visible;
        }
        
        // Apply also runs from OnEnable, so the sound plays at start when startHidden is false.
        if (visible && audioSource != null && SE != null)
        {
            audioSource.PlayOneShot(SE);
        }
    }
}
