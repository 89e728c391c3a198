/*
 * Destroys its GameObject once it has no children, checking every 3 seconds, so it lasts at least
 * 3 seconds even when empty.
 */
using System.Collections;
using UnityEngine;

namespace BloodEffectsPack
{
    public class KillEffect_Trail_Projector : MonoBehaviour
    {
        void Start()
        {
            StartCoroutine(CheckForChildrenAndDestroy());
        }

        private IEnumerator CheckForChildrenAndDestroy()
        {
            do
            {
                yield return new WaitForSeconds(3f);
            } while (transform.childCount != 0);

            Destroy(gameObject);
        }
    }
}
