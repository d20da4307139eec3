using UnityEngine;

/// <summary>The host's eye on the message prompt: each message it shows is printed to standard output.</summary>
public class PromptEcho : MonoBehaviour
{
    public MessagePromptScript prompt;
    string last;

    void LateUpdate()
    {
        bool shown = prompt != null && prompt.MessagePrompt != null && prompt.MessagePrompt.activeInHierarchy;
        string text = shown ? prompt.prompt.text : null;
        if (text != last && text != null) Device.Output.WriteLine("[prompt] " + text.Replace("\n", " "));
        last = text;
    }
}
