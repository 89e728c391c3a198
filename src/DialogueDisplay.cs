/*
 * Types a list of lines into a Text one character at a time, starting again from the first line
 * each time the object is enabled. A left click while typing stops the coroutine and shows the
 * whole line. A click on a finished line starts the next one. After the last line, the
 * hideOnFinish objects are switched off and the showOnFinish objects on. isTyping and lineComplete
 * decide which click action applies.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DialogueDisplay : MonoBehaviour
{
    [Header("Text")]
    public Text displayText;

    [System.Serializable]
    public class DialogueLine
    {
        [TextArea(2, 8)]
        public string text;
    }

    public List<DialogueLine> lines;
    public float charInterval = 0.05f;

    [Header("On Finish")]
    public List<GameObject> hideOnFinish;
    public List<GameObject> showOnFinish;

    private int currentLine = 0;
    private bool isTyping = false;
    private bool lineComplete = false;

    private Coroutine typingCoroutine;

    void OnEnable()
    {
        currentLine = 0;
        isTyping = false;
        lineComplete = false;

        if (displayText != null)
            displayText.text = "";

        // With an empty list nothing types and lineComplete stays false, so clicks do nothing.
        if (lines.Count > 0)
            typingCoroutine = StartCoroutine(TypeLine(lines[0].text));
    }

    void Update()
    {
        if (!Input.GetMouseButtonDown(0))
            return;

        if (isTyping)
        {
            StopCoroutine(typingCoroutine);
            isTyping = false;
            lineComplete = true;

            if (displayText != null)
                displayText.text = lines[currentLine].text;
        }
        else if (lineComplete)
        {
            currentLine++;

            if (currentLine < lines.Count)
            {
                lineComplete = false;
                typingCoroutine = StartCoroutine(TypeLine(lines[currentLine].text));
            }
            else
            {
                foreach (var obj in hideOnFinish)
                {
                    if (obj != null) obj.SetActive(false);
                }

                foreach (var obj in showOnFinish)
                {
                    if (obj != null) obj.SetActive(true);
                }
            }
        }
    }

    System.Collections.IEnumerator TypeLine(string line)
    {
        isTyping = true;
        lineComplete = false;

        if (displayText != null)
            displayText.text = "";

        foreach (char c in line)
        {
            if (displayText != null)
                displayText.text += c;

            // Each character waits charInterval, so a 20-character line at 0.05 takes about one
            // second, and at least one frame passes per character.
            yield return new WaitForSeconds(charInterval);
        }

        isTyping = false;
        lineComplete = true;
    }
}
