/*
 * While F is held, Update adds unscaled time and shows its ratio to holdDuration in the gauge.
 * Once the ratio reaches 1, it starts LoadSequence, which plays the transition state and OpenSE,
 * waits one real-time second and reloads the active scene by its build index. From then on the
 * loading flag keeps Update idle, and OnEnable clears that flag together with the timer and the
 * gauge.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Fキーを一定時間押し続けるとゲージが満ちてリロードする。
// 途中で離すとゲージが戻る。リロード前に Animator で演出を流す。
public class HoldToReload : MonoBehaviour
{
    public float holdDuration = 1f;

    public Image gaugeImage;

    public Animator transitionAnimator;

    public string transitionStateName = "Play";

    public AudioSource audioSource;

    public AudioClip OpenSE;

    private bool loading;
    private float holdTimer;

    private void OnEnable()
    {
        loading = false;
        holdTimer = 0f;
        if (gaugeImage != null)
        {
            gaugeImage.fillAmount = 0f;
        }
    }

    private void Update()
    {
        if (loading)
        {
            return;
        }

        if (Input.GetKey(KeyCode.F))
        {
            // Unscaled time keeps the hold working while Time.timeScale is 0.
            holdTimer += Time.unscaledDeltaTime;

            if (gaugeImage != null)
            {
                // With holdDuration 1, holding F for 0.25 s fills a quarter of the gauge.
                gaugeImage.fillAmount = Mathf.Clamp01(holdTimer / holdDuration);
            }

            if (holdTimer >= holdDuration)
            {
                StartCoroutine(LoadSequence());
            }
        }
        else
        {
            holdTimer = 0f;
            if (gaugeImage != null)
            {
                gaugeImage.fillAmount = 0f;
            }
        }
    }

    private IEnumerator LoadSequence()
    {
        // This is set before the first yield, so it takes effect at once and the sequence starts
        // only once.
        loading = true;

        if (transitionAnimator != null)
        {
            transitionAnimator.Play(transitionStateName);
        }

        audioSource.PlayOneShot(OpenSE);

        // This is a realtime wait, so a zero timeScale does not hold up the reload.
        yield return new WaitForSecondsRealtime(1f);

        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
}
