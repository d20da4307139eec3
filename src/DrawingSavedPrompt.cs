using TMPro;
using UnityEngine;

/// <summary>
/// Shows a save notice for two seconds and then hides it.
/// </summary>
public class DrawingSavedPrompt : MonoBehaviour
{
    public TextMeshProUGUI prompt_text;
    public GameObject Prompt;
    private Coroutine hideCoroutine;

    void Start(){
        Prompt.SetActive(false);
    }

    public void InitPrompt(string filename){
        Prompt.SetActive(true);
        prompt_text.text = "'" + filename + "' Saved Successfully";
        // A save during a notice restarts the timer, so the newer notice shows its full two seconds.
        if (hideCoroutine != null) StopCoroutine(hideCoroutine);
        hideCoroutine = StartCoroutine(DisablePrompt());
    }
    
    public System.Collections.IEnumerator DisablePrompt(){
        yield return new WaitForSeconds(2.0f);
        Prompt.SetActive(false);
    }
}
