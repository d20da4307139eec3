/*
 * Singleton on-screen message box that shows one message at a time, for a time scaled by message
 * length. Ordinary messages are queued, and a DisplayNextMessage coroutine shows the next one
 * whenever the box is hidden. An override message clears the queue, cancels the pending hide and
 * shows at once. HideMessageAfterDelay hides the box and clears its text, which lets the queue
 * runner move on.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class MessagePromptScript : MonoBehaviour
{
    [Header("References")]
    public TextMeshProUGUI prompt;
    public GameObject MessagePrompt;

    private struct PromptData
    {
        public string message;
        public bool isBold;

        public PromptData(string message, bool isBold)
        {
            this.message = message;
            this.isBold = isBold;
        }
    }

    private Queue<PromptData> messageQueue = new Queue<PromptData>();
    /// <summary>
    /// Display time is the length times 0.08 seconds, with a 2.2-second minimum: 50 characters get
    /// 4 seconds, and 27 or fewer get 2.2. Length is counted before bold tags are added.
    /// </summary>
    private float messageDisplayTimePerCharacter = 0.08f;
    private bool isDisplayingMessage = false;
    private Coroutine currentCoroutine;

    /// <summary>
    /// Set in Awake, so the last instance to wake becomes the one returned.
    /// </summary>
    public static MessagePromptScript Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        MessagePrompt.SetActive(false);
    }

    /// <summary>
    /// Null or whitespace-only messages are ignored. After an override, a queue runner that is
    /// waiting resumes once this message hides, finds the queue empty and ends.
    /// </summary>
    public void SendPrompt(string message, bool overrideCurrent = false, bool isBold = true)
    {
        if (string.IsNullOrWhiteSpace(message))
            return;

        if (overrideCurrent)
        {
            messageQueue.Clear();
            if (currentCoroutine != null)
            {
                StopCoroutine(currentCoroutine);
                currentCoroutine = null;
            }

            MessagePrompt.SetActive(true);
            prompt.text = isBold ? $"<b>{message}</b>" : message;
            UpdateSize();

            float displayDuration = Mathf.Max(2.2f, message.Length * messageDisplayTimePerCharacter);
            currentCoroutine = StartCoroutine(HideMessageAfterDelay(displayDuration));
        }
        else
        {
            messageQueue.Enqueue(new PromptData(message, isBold));

            // The flag stops a second runner from starting while one is already draining the
            // queue.
            if (!isDisplayingMessage)
            {
                StartCoroutine(DisplayNextMessage());
            }
        }
    }

    public void ClearPrompt()
    {
        messageQueue.Clear();
        if (currentCoroutine != null)
        {
            StopCoroutine(currentCoroutine);
        }

        MessagePrompt.SetActive(false);
        prompt.text = "";
        isDisplayingMessage = false;
    }

    private void DisplayMessage(string message, bool isBold)
    {
        if (currentCoroutine != null)
        {
            StopCoroutine(currentCoroutine);
            currentCoroutine = null;
        }

        MessagePrompt.SetActive(true);
        prompt.text = isBold ? $"<b>{message}</b>" : message;
        UpdateSize();

        float displayDuration = Mathf.Max(2.2f, message.Length * messageDisplayTimePerCharacter);
        currentCoroutine = StartCoroutine(HideMessageAfterDelay(displayDuration));
    }

    /// <summary>
    /// While the box is visible, for example during an override message, the loop checks again each
    /// frame without dequeuing.
    /// </summary>
    private IEnumerator DisplayNextMessage()
    {
        isDisplayingMessage = true;

        while (messageQueue.Count > 0)
        {
            if (!MessagePrompt.activeSelf)
            {
                PromptData next = messageQueue.Dequeue();
                DisplayMessage(next.message, next.isBold);
                yield return new WaitUntil(() => !MessagePrompt.activeSelf);
            }
            else
            {
                yield return null;
            }
        }

        isDisplayingMessage = false;
    }

    private IEnumerator HideMessageAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        MessagePrompt.SetActive(false);
        prompt.text = "";
        // Reset so that later calls do not try to stop a coroutine that has already finished.
        currentCoroutine = null;
    }

    /// <summary>
    /// Width is the unwrapped preferred width plus 30, and height is fontSize per line plus 16; a
    /// font size of 20 over two lines gives 56.
    /// </summary>
    private void UpdateSize()
    {
        // Ensure size is correct if 2 lines are needed
        prompt.ForceMeshUpdate();
        Vector2 exactTextBounds = prompt.GetPreferredValues(Mathf.Infinity, Mathf.Infinity);

        float singleLineHeight = prompt.fontSize;
        float padding = 30f;
        float newWidth = exactTextBounds.x + padding;
        float newHeight = singleLineHeight + 16f;

        // Multi-line calculation
        if (prompt.text.Contains("\n"))
        {
            // Counts only explicit newlines: Split returns one more piece than there are newlines.
            int lineCount = prompt.text.Split('\n').Length;
            newHeight = singleLineHeight * lineCount + 16f; // 16 is the padding value
        }

        RectTransform rt = MessagePrompt.GetComponent<RectTransform>();
        if (rt != null)
        {
            rt.sizeDelta = new Vector2(newWidth, newHeight);
        }
    }
}
