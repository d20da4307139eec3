/*
 * Fits its own rect to the input text's preferred size plus padding. UpdateSize runs only when
 * something calls it, and it needs the TMP_InputField that Awake looks up.
 */
using TMPro;
using UnityEngine;

// On a dimension's text input ("Dimension" tag).
public class TextInputScript : MonoBehaviour
{
    public Vector2 padding = new Vector2(4f, 2f);

    private TMP_InputField input;

    private void Awake()
    {
        input = GetComponent<TMP_InputField>();
    }

    public void UpdateSize()
    {
        TMP_Text text = input.textComponent;
        ((RectTransform)transform).sizeDelta = new Vector2(text.preferredWidth + padding.x, text.preferredHeight + padding.y);
    }
}
