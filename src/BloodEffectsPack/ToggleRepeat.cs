/*
 * From Start, a coroutine flips each target's active state, then waits toggleDuration seconds and
 * repeats until this component is destroyed. The first flip happens at once.
 */
using System.Collections;
using UnityEngine;

namespace BloodEffectsPack
{
    public class ToggleRepeat : MonoBehaviour
    {
        public float toggleDuration = 2f;
        public GameObject[] targetGameObjects;

        private Coroutine toggleCoroutine;

        void Start()
        {
            toggleCoroutine = StartCoroutine(Toggle());
        }

        void Update()
        {
        }

        IEnumerator Toggle()
        {
            while (true)
            {
                for (int i = 0; i < targetGameObjects.Length; i++)
                {
                    // Each target flips relative to its own activeSelf, so targets that start in
                    // opposite states stay opposite.
                    targetGameObjects[i].SetActive(!targetGameObjects[i].activeSelf);
                }
                // The wait uses scaled time, so toggling pauses while Time.timeScale is 0.
                yield return new WaitForSeconds(toggleDuration);
            }
        }

        void OnDestroy()
        {
            if (toggleCoroutine != null)
            {
                StopCoroutine(toggleCoroutine);
            }
        }
    }
}
