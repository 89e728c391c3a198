/*
 * Hides targetObject when both InputFields hold exactly the expected strings; CheckAnswer is
 * public so it can be wired to a UI event.
 */
using UnityEngine;
using UnityEngine.UI;

public class NumberInputChecker : MonoBehaviour
{
    [SerializeField] private InputField inputField1;
    [SerializeField] private InputField inputField2;
    [SerializeField] private string correctNumber1 = "48";
    [SerializeField] private string correctNumber2 = "27";
    [SerializeField] private GameObject targetObject;

    public void CheckAnswer()
    {
        // The comparison is exact, so " 48" or "048" does not match "48".
        if (inputField1.text == correctNumber1 && inputField2.text == correctNumber2)
        {
            targetObject.SetActive(false);
        }
    }
}
