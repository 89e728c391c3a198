/*
 * Destroys its GameObject after a random lifetime, picked once in Start and waited out by a
 * coroutine.
 */
using System.Collections;
using UnityEngine;

namespace BloodEffectsPack
{
    public class KillEffect : MonoBehaviour
    {
        public float minLifetime = 3f;
        public float maxLifetime = 5f;
        private float lifetime;
        private Coroutine currentCoroutine;

        private void Start()
        {
            // With the default fields the lifetime lands between 3 and 5 seconds.
            lifetime = Random.Range(minLifetime, maxLifetime);
            currentCoroutine = StartCoroutine(Kill());
        }

        private IEnumerator Kill()
        {
            yield return new WaitForSeconds(lifetime);
            Destroy(gameObject);
        }

        void OnDestroy()
        {
            // Stops the pending wait when the object is destroyed some other way before the
            // lifetime runs out.
            if (currentCoroutine != null)
            {
                StopCoroutine(currentCoroutine);
            }
        }
    }
}
